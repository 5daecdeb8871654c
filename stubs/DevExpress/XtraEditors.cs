// Stand-in for DevExpress, written for this project: only the members that RepositoryItemPopTextEdit,
// PopTextEdit and the example call, built on WinForms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Registrator;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseBackColor { get; set; }
    }

    public class AppearanceObject
    {
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public Font Font { get; set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles { Standard }
}

namespace DevExpress.XtraEditors.Drawing
{
    /// <summary>A renderer is not rebuilt: the editor draws as a text box.</summary>
    public class ButtonEditPainter { }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    /// <summary>A renderer is not rebuilt: the editor draws as a text box.</summary>
    public class PopupContainerEditViewInfo { }
}

namespace DevExpress.XtraEditors.Registrator
{
    [AttributeUsage(AttributeTargets.Class)]
    public class UserRepositoryItemAttribute : Attribute
    {
        public UserRepositoryItemAttribute(string registerMethodName)
        {
            RegisterMethodName = registerMethodName;
        }

        public string RegisterMethodName { get; }
    }

    public class EditorClassInfo
    {
        /// <summary>
        /// Only the name and editor type are kept here; the properties type, view-info type,
        /// painter and design-time flag are ignored, unlike DevExpress, which uses them.
        /// </summary>
        public EditorClassInfo(string name, Type editorType, Type propertiesType, Type viewInfoType, Drawing.ButtonEditPainter painter, bool designTimeVisible)
        {
            Name = name;
            EditorType = editorType;
        }

        public string Name { get; }
        public Type EditorType { get; }
    }

    public class EditorRegistrationInfo
    {
        public static EditorRegistrationInfo Default { get; } = new EditorRegistrationInfo();
        public List<EditorClassInfo> Editors { get; } = new List<EditorClassInfo>();
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem
    {
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();

        public virtual string EditorTypeName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Clone makes a blank instance of the same type without copying any settings, unlike
        /// DevExpress, whose Clone copies the item's properties.
        /// </summary>
        public virtual object Clone()
        {
            return Activator.CreateInstance(GetType());
        }

        /// <summary>Makes the editor registered under EditorTypeName.</summary>
        public virtual BaseEdit CreateEditor()
        {
            EditorClassInfo info = EditorRegistrationInfo.Default.Editors.Find(i => i.Name == EditorTypeName);
            return (BaseEdit)Activator.CreateInstance(info.EditorType);
        }
    }

    public class RepositoryItemPopupContainerEdit : RepositoryItem
    {
        public PopupContainerControl PopupControl { get; set; }
        public TextEditStyles TextEditStyle { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    public class PopupContainerControl : Panel { }

    /// <summary>
    /// BaseEdit is a WinForms TextBox here, unlike DevExpress, whose editors are controls of their
    /// own.
    /// </summary>
    public class BaseEdit : TextBox
    {
        public Repository.RepositoryItem Properties { get; set; }

        public virtual string EditorTypeName
        {
            get { return string.Empty; }
        }
    }

    /// <summary>Opens its Properties.PopupControl in a drop-down under the box.</summary>
    public class PopupContainerEdit : BaseEdit
    {
        private readonly ToolStripDropDown popup = new ToolStripDropDown();

        public PopupContainerEdit()
        {
            popup.AutoClose = false;
        }

        public bool IsPopupOpen
        {
            get { return popup.Visible; }
        }

        public void ShowPopup()
        {
            Control control = ((Repository.RepositoryItemPopupContainerEdit)Properties).PopupControl;
            if (popup.Items.Count == 0 || ((ToolStripControlHost)popup.Items[0]).Control != control)
            {
                popup.Items.Clear();
                popup.Items.Add(new ToolStripControlHost(control));
            }
            popup.Items[0].AutoSize = false;
            popup.Items[0].Size = control.Size;
            popup.Show(this, new Point(0, Height));
        }

        public void ClosePopup()
        {
            popup.Close();
        }

        /// <summary>The popup control belongs to the repository item, so it is taken out, not disposed.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                popup.Items.Clear();
                popup.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
