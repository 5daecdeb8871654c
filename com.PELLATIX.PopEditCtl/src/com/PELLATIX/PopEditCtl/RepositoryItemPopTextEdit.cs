/*
 * Holds the settings and drop-down grid for PopTextEdit and registers the editor with DevExpress.
 * A static constructor runs the registration, and the instance constructor builds a
 * PopupContainerControl that hosts a GridControl and its GridView. CreateEditor copies the
 * settings into each new PopTextEdit and subscribes private handlers to the editor's three events.
 * Those handlers forward each call, with its ref flag, to handlers attached to this item.
 * DropDownWidth and DropDownHeight are stored only as the popup container's size.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
namespace com.PELLATIX.PopEditCtl
{
    /// <summary>
    /// Names the static registration method below for the DevExpress designer.
    /// </summary>
    [UserRepositoryItem("RegisterPopTextEdit")]
    public class RepositoryItemPopTextEdit : RepositoryItemPopupContainerEdit
    {
        public const string PopTextEditName = "PopTextEdit";

        [Category("数据"), Description("当前文本对应的下拉DropDownView列名")]
        public string MappingName
        {
            get
            {
                return this.mappingName;
                
            }
             set
              {
                 this.mappingName = value;

              }
        }

        [Category("数据"), Description("当前下拉DropDownView的主列名和值对")]
        public SortedList IdCol
        {
            get
            {
                return this.idCol;
            }
            set
            {
                this.idCol = value;
            }
        }

        [Category("行为"), Description("获取数据的最大行数")]
        public int MaxRow
        {
            get
            {
                return this.maxRow;
            }
            set
            {
                this.maxRow = value;
            }
        }

        [Category("行为"), Description("获取数据行数的下限")]
        public int MinRow
        {
            get
            {
                return this.minRow;
            }
            set
            {
                this.minRow = value;
            }
        }

        [Category("行为"), Description("当前文本是否必选")]
        public bool MustChoice
        {
            get
            {
                return this.mustChoice;
            }
            set
            {
                this.mustChoice = value;
            }
        }

        [Category("行为"), Description("当前录入文本时过滤的表达式格式: 字段1={0} or 字段2 like '%{0}%'")]
        public string Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                this.filter = value;
            }
        }

        [Category("行为"), Description("当前文本头字串与之相同时为非必选")]
        public string CancelMust
        {
            get
            {
                return this.cancelMust;
            }
            set
            {
                this.cancelMust = value;
            }
        }

        [Category("外观"), Description("下拉的宽度")]
        public int DropDownWidth
        {
            get
            {
                return this.popupContainer.Width;
            }
            set
            {
                this.popupContainer.Width = value;
            }
        }

        [Category("外观"), Description("下拉的高度")]
        public int DropDownHeight
        {
            get
            {
                return this.popupContainer.Height;
            }
            set
            {
                this.popupContainer.Height = value;
            }
        }

        [Category("行为"), Description("暂停响应文本变化事件,防止递归")]
        public bool StopChange
        {
            get
            {
                return this.stopChange;
            }
            set
            {
                this.stopChange = value;
            }
        }

        [Category("数据"), Description("下拉的数据视图")]
        public GridView DropDownView
        {
            get
            {
                return this.gridView;
            }
            set
            {
                // Existing columns are removed first, so repeated assignments do not pile up
                // columns.
                this.gridView.Columns.Clear();
                foreach (GridColumn current in value.Columns)
                {
                    GridColumn column = new GridColumn();
                    column.Caption = current.Caption;
                    column.FieldName = current.FieldName;
                    column.Width = current.Width;
                    // Each copy is read-only, cannot be focused, grouped or moved, and can only be
                    // resized.
                    column.AppearanceHeader.Options.UseFont = true;
                    // Header and cell fonts are fixed here and ignore the source column's
                    // appearance; every column shares the one Font of this class.
                    column.AppearanceHeader.Font = dropDownFont;
                    column.AppearanceCell.Options.UseFont = true;
                    column.AppearanceCell.Font = dropDownFont;
                    column.Visible = current.Visible;
                    // Each copied column keeps the source column's VisibleIndex, so the
                    // drop-down shows the source view's visible order.
                    column.VisibleIndex = current.VisibleIndex;
                    column.OptionsColumn.AllowEdit = false;
                    column.OptionsColumn.AllowFocus = false;
                    column.OptionsColumn.AllowGroup = DefaultBoolean.False;
                    column.OptionsColumn.AllowMove = false;
                    column.OptionsColumn.AllowSize = true;
                    this.gridView.Columns.Add(column);
                    // Visible is set again on the column now held in the collection, after Add.
                    this.gridView.Columns[this.gridView.Columns.Count - 1].Visible = current.Visible;
                }
            }
        }

        [Category("数据"), Description("设置或获取当前弹出的数据源")]
        public DataView DataSource
        {
            // A null grid data source gives null. Any source other than a DataView makes the cast
            // throw.
            get
            {
                return (DataView)this.gridControl.DataSource;
            }
            set
            {
                // The editor changes RowFilter on this DataView, so anything else bound to the
                // same DataView sees those filters.
                this.gridControl.DataSource = value;
            }
        }

        [Browsable(false)]
        public PopupContainerControl PopContainer
        {
            get
            {
                return base.PopupControl;
            }
            set
            {
                base.PopupControl = value;
            }
        }

        [Category("数据"), Description("当前数据源的主列名和Gridview主列对")]
        public SortedList KeyCol
        {
            get
            {
                return this.keyCol;
            }
            set
            {
                this.keyCol = value;
            }
        }

        [Category("数据"), Description("装载当前输入框的容器网格")]
        public GridView ParentGridview
        {
            get
            {
                return this.parentGridview;
            }
            set
            {
                this.parentGridview = value;
            }
        }

        public override string EditorTypeName
        {
            get
            {
                return PopTextEditName;
            }
        }

        static RepositoryItemPopTextEdit()
        {
            // Registration runs once, before the first instance or static member of this type is
            // used.
            RegisterPopTextEdit();
        }

        public RepositoryItemPopTextEdit()
        {
            this.popupContainer = new PopupContainerControl();
            this.gridControl = new GridControl();
            this.gridView = new GridView();
            // The container is set as the popup before its contents are added, and the grid fills
            // it through Dock.
            base.PopupControl = this.popupContainer;
            base.AppearanceDisabled.Options.UseBackColor = true;
            base.TextEditStyle = TextEditStyles.Standard;
            this.popupContainer.Controls.Add(this.gridControl);
            this.popupContainer.Location = new Point(200, 3);
            // DropDownWidth and DropDownHeight read the container's own size, so this line writes
            // back its current size.
            this.popupContainer.Size = new Size(this.DropDownWidth, this.DropDownHeight);
            this.gridControl.MainView = this.gridView;
            this.gridControl.Dock = DockStyle.Fill;
            this.gridControl.ViewCollection.AddRange(new BaseView[] { this.gridView });
            this.gridView.GridControl = this.gridControl;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.OptionsView.ShowIndicator = false;
            // The drop-down grid is read-only; selection goes through the editor's click and key
            // handlers.
            this.gridView.OptionsBehavior.Editable = false;
        }

        public static void RegisterPopTextEdit()
        {
            // Binds the name to PopTextEdit, this item type, the popup container view info and a
            // button painter.
            EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(PopTextEditName, typeof(PopTextEdit), typeof(RepositoryItemPopTextEdit), typeof(PopupContainerEditViewInfo), new ButtonEditPainter(), true));
        }

        public override object Clone()
        {
            RepositoryItemPopTextEdit item = (RepositoryItemPopTextEdit)base.Clone();
            item.Filter = this.Filter;
            item.MustChoice = this.MustChoice;
            item.MappingName = this.MappingName;
            item.CancelMust = this.CancelMust;
            // IdCol, KeyCol and DataSource are assigned by reference, so the clone shares the same
            // lists and DataView. DropDownView goes through its column-copying setter.
            item.IdCol = this.IdCol;
            item.DropDownHeight = this.DropDownHeight;
            item.DropDownWidth = this.DropDownWidth;
            item.MaxRow = this.MaxRow;
            item.MinRow = this.MinRow;
            item.DropDownView = this.DropDownView;
            item.DataSource = this.DataSource;
            item.KeyCol = this.KeyCol;
            return item;
        }

        public override BaseEdit CreateEditor()
        {
            PopTextEdit editor = (PopTextEdit)base.CreateEditor();
            editor.Filter = this.Filter;
            editor.MustChoice = this.MustChoice;
            editor.MappingName = this.MappingName;
            editor.CancelMust = this.CancelMust;
            editor.IdCol = this.IdCol;
            editor.DropDownHeight = this.DropDownHeight;
            editor.DropDownWidth = this.DropDownWidth;
            // The editor's MaxRow setter also resets its lastCallRow to this value.
            editor.MaxRow = this.MaxRow;
            editor.MinRow = this.MinRow;
            // Assigning Properties hooks the editor to this item's drop-down grid, so every editor
            // made here shares one grid.
            editor.Properties = this;
            // The editor's events go to private relays, which call whatever handlers are attached
            // to this item's events at that moment.
            editor.BeforPopMenu += new EventPopMenu(this.PopTextEdit_BeforPopMenu);
            editor.AfterPopMenu += new EventPopMenu(this.PopTextEdit_AfterPopMenu);
            editor.CallBackDataSource += new EventPopMenu(this.PopTextEdit_CallBackDataSource);
            return editor;
        }

        private void PopTextEdit_CallBackDataSource(object sender, string item, ref bool ReStr)
        {
            if (this.callBackDataSource != null)
            {
                // ReStr is passed by ref, so a flag set by this item's subscriber reaches the
                // editor that raised the event.
                this.callBackDataSource(sender, item, ref ReStr);
            }
        }

        private void PopTextEdit_BeforPopMenu(object sender, string item, ref bool ReStr)
        {
            if (this.beforPopMenu != null)
            {
                this.beforPopMenu(sender, item, ref ReStr);
            }
        }

        private void PopTextEdit_AfterPopMenu(object sender, string item, ref bool ReStr)
        {
            if (this.afterPopMenu != null)
            {
                this.afterPopMenu(sender, item, ref ReStr);
            }
        }
        [Category("行为"), Description("弹出菜单前")]
        public event EventPopMenu BeforPopMenu
        {
            add
            {
                // Adding and removing handlers lock on this item so concurrent changes to the
                // delegate field do not overwrite each other.
                lock (this)
                {
                    this.beforPopMenu = (EventPopMenu)Delegate.Combine(this.beforPopMenu, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.beforPopMenu = (EventPopMenu)Delegate.Remove(this.beforPopMenu, value);
                }
            }
        }
         [Category("行为"), Description("选中弹出菜单后")]
        public event EventPopMenu AfterPopMenu
        {
            add
            {
                lock (this)
                {
                       this.afterPopMenu =  (EventPopMenu)Delegate.Combine(this.afterPopMenu, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.afterPopMenu = (EventPopMenu)Delegate.Remove(this.afterPopMenu, value);
                }
            }
        }
        [Category("行为"), Description("请求重新检索数据")]
        public event EventPopMenu CallBackDataSource
        {
            add
            {
                lock (this)
                {
                    this.callBackDataSource = (EventPopMenu)Delegate.Combine(this.callBackDataSource, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this.callBackDataSource = (EventPopMenu)Delegate.Remove(this.callBackDataSource, value);
                }
            }
        }
        private EventPopMenu beforPopMenu;
        private EventPopMenu afterPopMenu;
        private EventPopMenu callBackDataSource;
        private SortedList idCol = new SortedList();
        /// <summary>
        /// Default 5000, the same value as the editor's own initial MaxRow.
        /// </summary>
        private int maxRow = 5000;
        private PopupContainerControl popupContainer;
        private GridControl gridControl;
        private GridView gridView;
        private int minRow = 300;
        /// <summary>
        /// One static font shared by every copied drop-down column header and cell.
        /// </summary>
        private static readonly Font dropDownFont = new Font("宋体", 10.5f);
        private bool mustChoice = false;
        private GridView parentGridview;
        private bool stopChange = false;
        /// <summary>
        /// Separate list per item unless Clone or a KeyCol assignment replaces it with a shared
        /// one.
        /// </summary>
        private SortedList keyCol = new SortedList();
        private string mappingName;
        private string filter;
        private string cancelMust;
    }
}
