/*
 * Builds a demo form over one table of sixteen fruits and shows the pop-up editors against it:
 * three PopTextBox controls with different settings, and one PopTextEdit made from a
 * RepositoryItemPopTextEdit next to a DevExpress grid of orders. Each PopTextBox lists its own
 * empty copy of the table. Its CallBackDataSource handler refills that copy from the full table
 * with at most MaxRow rows matching the expression it is passed. Every AfterPopMenu goes through
 * Picked, which writes the pick and its code to a label and vetoes the pick while the check box is
 * ticked. The tables, form, label and check box are static so that Box and Picked can share them.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using com.PELLATIX.PopEditCtl;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Example
{
    /// <summary>
    /// 示例:下拉框按输入过滤,数据不足时从全表重新检索
    /// </summary>
    static class Program
    {
        static readonly DataTable full = new DataTable();
        static readonly Form form = new Form();
        static readonly Label picked = new Label();
        static readonly CheckBox veto = new CheckBox();

        [STAThread]
        static void Main()
        {
            full.Columns.Add("code");
            full.Columns.Add("name");
            string[] names = { "apple", "apricot", "avocado", "banana", "blueberry", "cherry", "grape", "lemon", "lime", "mango", "melon", "orange", "papaya", "peach", "pear", "plum" };
            // Codes are zero-padded to two digits, so the first fruit is C01 and the sixteenth is
            // C16; with code like '{0}%', typing C1 matches C10 to C16 but not C01.
            for (int i = 0; i < names.Length; i++) full.Rows.Add("C" + (i + 1).ToString("00"), names[i]);

            form.Text = "PopEditCtl";
            form.SetBounds(100, 100, 460, 420);
            PopTextBox free = Box("Filter, CallBack", 10);
            PopTextBox must = Box("MustChoice, CancelMust '*'", 50);
            // A pick is required when leaving this box; per the tests, text starting with * gets
            // out of that, and the prefix is left out of the filter.
            must.MustChoice = true;
            must.CancelMust = "*";
            // This grid only gives layout: its columns bind by DataPropertyName to code and name,
            // with code hidden, and once it is assigned as datagridview the drop-down takes these
            // columns.
            DataGridView layout = new DataGridView();
            layout.AutoGenerateColumns = false;
            layout.Columns.Add("code", "Code");
            layout.Columns.Add("name", "Name");
            layout.Columns[0].DataPropertyName = "code";
            layout.Columns[1].DataPropertyName = "name";
            layout.Columns[0].Visible = false;
            must.datagridview = layout;
            // Box returns the new box, so the setting is made on it directly; with KeyEnterNext,
            // Enter in this box reaches KeyDown handlers as Tab.
            Box("KeyEnterNext", 90).KeyEnterNext = true;
            veto.SetBounds(10, 130, 200, 24);
            veto.Text = "AfterPopMenu vetoes";
            picked.SetBounds(10, 160, 420, 24);
            form.Controls.Add(veto);
            form.Controls.Add(picked);

            // The grid and view are linked both ways, because the view reaches its rows through
            // GridControl; a pick in the PopTextEdit writes its code into these rows.
            GridControl parent = new GridControl();
            GridView parentView = new GridView();
            parent.MainView = parentView;
            parentView.GridControl = parent;
            DataTable orders = new DataTable();
            orders.Columns.Add("order");
            orders.Columns.Add("fruit");
            // Fruit starts empty in both orders and is filled from the code of a pick.
            orders.Rows.Add("order 1", string.Empty);
            orders.Rows.Add("order 2", string.Empty);
            parent.DataSource = orders;
            parent.SetBounds(10, 230, 420, 130);
            form.Controls.Add(parent);

            RepositoryItemPopTextEdit item = new RepositoryItemPopTextEdit();
            GridView layoutView = new GridView();
            layoutView.Columns.Add(new GridColumn { Caption = "Code", FieldName = "code", Width = 60 });
            layoutView.Columns.Add(new GridColumn { Caption = "Name", FieldName = "name", Width = 150 });
            item.DropDownView = layoutView;
            // Unlike the boxes, this item filters the full table directly and has no
            // CallBackDataSource handler.
            item.DataSource = new DataView(full);
            // {0} takes the typed text: typing ap gives code like 'ap%' or name like '%ap%'.
            item.Filter = "code like '{0}%' or name like '%{0}%'";
            item.MappingName = "name";
            item.IdCol["code"] = string.Empty;
            // Maps the picked row's code to the fruit column of the parent's focused row.
            item.KeyCol["code"] = "fruit";
            item.ParentGridview = parentView;
            item.DropDownWidth = 260;
            item.DropDownHeight = 200;
            // Picked reads the same IdCol that the item fills, so the label shows the code of the
            // row just picked.
            item.AfterPopMenu += Picked(item.IdCol);
            Label label = new Label();
            label.SetBounds(10, 190, 190, 24);
            label.Text = "PopTextEdit, KeyCol to grid";
            // CreateEditor makes the registered PopTextEdit, which carries this item's settings
            // and events.
            PopTextEdit edit = (PopTextEdit)item.CreateEditor();
            edit.SetBounds(210, 190, 200, 24);
            form.Controls.Add(label);
            form.Controls.Add(edit);
            Application.Run(form);
        }

        /// <summary>
        /// Each editor gets its own handler, bound to that editor's IdCol. When the handler runs,
        /// IdCol already holds the picked row's code; per the tests, a veto puts the old keys back
        /// after it returns.
        /// </summary>
        static EventPopMenu Picked(SortedList idCol)
        {
            return delegate (object sender, string item, ref bool ReStr)
            {
                // Ticking the check box sets ReStr, which cancels the pick: the typed text, the
                // old keys and the open drop-down stay.
                ReStr = veto.Checked;
                picked.Text = (ReStr ? "vetoed " : "picked ") + item + ", code=" + idCol["code"];
            };
        }

        /// <summary>
        /// Places a captioned PopTextBox at height y and wires it to its own copy of the fruits.
        /// </summary>
        static PopTextBox Box(string caption, int y)
        {
            Label label = new Label();
            label.SetBounds(10, y, 190, 24);
            label.Text = caption;
            PopTextBox box = new PopTextBox();
            box.SetBounds(210, y, 200, 24);
            // Clone copies the columns but no rows, so the list stays empty until the callback
            // fills it.
            DataTable shown = full.Clone();
            box.datagridview.DataSource = new DataView(shown);
            box.Filter = "code like '{0}%' or name like '%{0}%'";
            box.MappingName = "name";
            box.IdCol["code"] = string.Empty;
            box.MinRow = 3;
            box.MaxRow = 8;
            box.DropDownWidth = 260;
            box.DropDownHeight = 200;
            box.CallBackDataSource += delegate (object sender, string item, ref bool ReStr)
            {
                // item is a filter expression here, such as name like '%an%'. The copy is cleared
                // first so that rows of an earlier filter don't stay, and then at most MaxRow
                // matches are imported.
                shown.Clear();
                foreach (DataRow row in full.Select(item))
                    if (shown.Rows.Count < box.MaxRow) shown.ImportRow(row);
            };
            box.AfterPopMenu += Picked(box.IdCol);
            form.Controls.Add(label);
            form.Controls.Add(box);
            return box;
        }
    }
}
