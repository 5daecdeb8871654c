// Stand-in for DevExpress, written for this project: only the members that RepositoryItemPopTextEdit,
// PopTextEdit and the example call. The grid is a WinForms DataGridView laid out by its GridView.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// GridControl is a WinForms DataGridView here, unlike DevExpress, where it is a control of its
    /// own drawn through its views.
    /// </summary>
    public class GridControl : DataGridView
    {
        public GridControl()
        {
            BindingContext = new BindingContext();
            AllowUserToAddRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        }

        public BaseView MainView { get; set; }
        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            ApplyView();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible) ApplyView();
        }

        /// <summary>Shows the columns of the main view in VisibleIndex order, or every column of the data where it has none.</summary>
        private void ApplyView()
        {
            GridView view = MainView as GridView;
            if (view == null) return;
            RowHeadersVisible = view.OptionsView.ShowIndicator;
            ReadOnly = !view.OptionsBehavior.Editable;
            if (view.Columns.Count == 0) return;
            AutoGenerateColumns = false;
            Columns.Clear();
            foreach (GridColumn column in view.Columns.OrderBy(c => c.VisibleIndex))
            {
                DataGridViewTextBoxColumn shown = new DataGridViewTextBoxColumn();
                shown.Name = shown.DataPropertyName = column.FieldName;
                shown.HeaderText = column.Caption;
                shown.Width = column.Width;
                shown.Visible = column.Visible;
                shown.ReadOnly = !column.OptionsColumn.AllowEdit;
                shown.Resizable = column.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
                if (column.AppearanceHeader.Options.UseFont) shown.HeaderCell.Style.Font = column.AppearanceHeader.Font;
                if (column.AppearanceCell.Options.UseFont) shown.DefaultCellStyle.Font = column.AppearanceCell.Font;
                Columns.Add(shown);
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public DefaultBoolean AllowGroup { get; set; } = DefaultBoolean.Default;
        public bool AllowMove { get; set; } = true;
        public bool AllowSize { get; set; } = true;
    }

    public class GridColumn
    {
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public int Width { get; set; } = 75;
        public bool Visible { get; set; } = true;
        public int VisibleIndex { get; set; }
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView
    {
        public GridControl GridControl { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
    }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    public class GridView : BaseView
    {
        public List<GridColumn> Columns { get; } = new List<GridColumn>();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();

        public int RowCount
        {
            get { return GridControl.Rows.Count; }
        }

        /// <summary>
        /// A handle outside the rows throws here, unlike DevExpress, whose GetDataRow gives null
        /// for a handle that is not a data row.
        /// </summary>
        public DataRow GetDataRow(int rowHandle)
        {
            return ((DataRowView)GridControl.Rows[rowHandle].DataBoundItem).Row;
        }

        public DataRow GetFocusedDataRow()
        {
            return GridControl.CurrentRow == null ? null : GetDataRow(GridControl.CurrentRow.Index);
        }

        public void SetFocusedRowCellValue(string fieldName, object value)
        {
            GetFocusedDataRow()[fieldName] = value;
        }
    }
}
