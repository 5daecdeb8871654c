/*
 * Implements a DevExpress popup editor that filters a drop-down grid as the user types and copies
 * the picked row into the editor text, the IdCol list and, if set, the parent grid's focused row.
 * Typing, entering and key presses pass through CallBackData or KeyFilter, which set the DataView
 * RowFilter. They raise CallBackDataSource to refetch when too few rows match. Picking a row from
 * a click, Return or a single remaining match runs Pick and then SaveKey, which AfterPopMenu can
 * veto. lastFilterValue and lastCallRow carry the previous fetch between calls, and StopChange
 * keeps the editor's own Text assignment from filtering again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using Interop;
namespace com.PELLATIX.PopEditCtl
{
    /// <summary>
    /// RepositoryItemPopTextEdit的编辑器:与PopTextBox相同的下拉规则,
    /// 下拉为Properties的DropDownView,数据为Properties的DataSource;
    /// 选中后如有ParentGridview,按KeyCol将选中行的值写入其当前行
    /// </summary>
    public class PopTextEdit : PopupContainerEdit
    {
        /// <summary>
        /// Composite format whose {0} receives the typed text; with no Filter set, CallBackData
        /// returns without filtering.
        /// </summary>
        public string Filter { get; set; }
        /// <summary>
        /// When true and the text lacks the CancelMust prefix, entering filters by IdCol, and
        /// leaving requires exactly one remaining row.
        /// </summary>
        public bool MustChoice { get; set; }
        public string MappingName { get; set; }
        public string CancelMust { get; set; }
        /// <summary>
        /// Shared with the repository item by reference. Keys are data-source column names, and
        /// values are the current key values that SaveKey fills and KeyFilter reads.
        /// </summary>
        public SortedList IdCol { get; set; }
        public int DropDownHeight { get; set; }
        public int DropDownWidth { get; set; }
        public int MaxRow
        {
            get { return maxRow; }
            // Setting MaxRow also resets lastCallRow to the same value, so lastCallRow < MaxRow is
            // false until the next fetch. CallBackData then judges reuse by MinRow alone.
            set
            {
                lastCallRow = value;
                maxRow = value;
            }
        }

        public int MinRow { get; set; }

        public event EventPopMenu BeforPopMenu;
        public event EventPopMenu AfterPopMenu;
        public event EventPopMenu CallBackDataSource;

        private int maxRow = 5000;
        /// <summary>
        /// Row count of the DataView after the last refetch; compared with MaxRow to decide whether
        /// narrower text can reuse those rows.
        /// </summary>
        private int lastCallRow = 5000;
        /// <summary>
        /// Text of the last refetch. Later text that starts with it counts as a narrowing of that
        /// fetch.
        /// </summary>
        private string lastFilterValue = "'";

        public override string EditorTypeName
        {
            get { return RepositoryItemPopTextEdit.PopTextEditName; }
        }

        /// <summary>
        /// 关联的RepositoryItemPopTextEdit,同时挂上其下拉网格的点击和按键
        /// </summary>
        public new RepositoryItemPopTextEdit Properties
        {
            get { return (RepositoryItemPopTextEdit)base.Properties; }
            // Besides storing the item, this hooks the drop-down grid's click and key events, so
            // CreateEditor must assign Properties before the popup is used.
            set
            {
                base.Properties = value;
                value.DropDownView.GridControl.Click += new EventHandler(Grid_Click);
                value.DropDownView.GridControl.KeyDown += new KeyEventHandler(Grid_KeyDown);
            }
        }

        private GridView View
        {
            get { return Properties.DropDownView; }
        }

        private bool Cancelled(string text)
        {
            // With CancelMust null or empty, no text ever counts as cancelled. Otherwise the text
            // must begin with CancelMust.
            return !string.IsNullOrEmpty(CancelMust) && text.IndexOf(CancelMust) == 0;
        }

        public void ShowDropDown()
        {
            // Sizes the popup container from this editor's copies of the sizes, which CreateEditor
            // took from the repository item.
            Properties.PopContainer.Size = new System.Drawing.Size(DropDownWidth, DropDownHeight);
            if (!IsPopupOpen) ShowPopup();
        }

        /// <summary>
        /// 选定下拉行后将值复制到窗体及父网格的当前行
        /// </summary>
        protected virtual bool SaveKey(DataRow row, string value)
        {
            // Snapshot of IdCol before overwriting. Both SortedLists hold the same keys in sorted
            // order, so index i restores the same entry on veto.
            SortedList sl = new SortedList();
            for (int i = 0; i < IdCol.Count; i++)
            {
                sl[IdCol.GetKey(i).ToString()] = IdCol.GetByIndex(i).ToString();
                // Entries with an empty key keep their old value. The others take the picked row's
                // value in the column named by the key.
                if (!string.IsNullOrEmpty(IdCol.GetKey(i).ToString()))
                    IdCol.SetByIndex(i, row[IdCol.GetKey(i).ToString()].ToString());
            }
            bool flag = false;
            if (null != AfterPopMenu) AfterPopMenu(this, value, ref flag);
            // A handler that sets the flag vetoes the pick: IdCol is restored and the caller
            // leaves the popup open.
            if (flag)
            {
                for (int i = 0; i < sl.Count; i++) IdCol.SetByIndex(i, sl.GetByIndex(i).ToString());
                return false;
            }
            // StopChange brackets the Text assignment so OnTextChanged does not reopen the
            // drop-down and filter again on this value.
            Properties.StopChange = true;
            Text = value;
            Properties.StopChange = false;
            GridView parent = Properties.ParentGridview;
            if (parent != null)
            {
                // Each KeyCol entry copies the picked row's column named by its key into the
                // parent's focused-row column named by its value.
                for (int i = 0; i < Properties.KeyCol.Count; i++)
                    parent.SetFocusedRowCellValue(Properties.KeyCol.GetByIndex(i).ToString(), row[Properties.KeyCol.GetKey(i).ToString()]);
            }
            return true;
        }

        /// <summary>
        /// 选定行:保留CancelMust前缀,赋值成功则按IdCol过滤并关闭下拉
        /// </summary>
        private void Pick(DataRow row)
        {
            string value = row[MappingName].ToString();
            // The prefix is kept so the text stays in the not-required state after a pick.
            if (Cancelled(Text)) value = CancelMust + value;
            if (SaveKey(row, value))
            {
                // After a successful pick, the view is narrowed to rows matching the new IdCol
                // values, which is what OnValidating's single-row check then sees.
                KeyFilter(false);
                ClosePopup();
            }
        }

        /// <summary>
        /// 按IdCol中的值过滤下拉数据,refresh时结果不是一行则请求重新检索
        /// </summary>
        protected virtual void KeyFilter(bool refresh)
        {
            DataView mydv = Properties.DataSource;
            if (null == mydv) return;
            string sfilter = string.Empty;
            for (int i = 0; i < IdCol.Count; i++)
            {
                if (IdCol.GetByIndex(i) == null) IdCol.SetByIndex(i, string.Empty);
                // An entry adds a clause only when both its key and its value are non-empty. With
                // no such entries, sfilter stays empty and all rows show.
                if (!string.IsNullOrEmpty(IdCol.GetKey(i).ToString()) && !string.IsNullOrEmpty(IdCol.GetByIndex(i).ToString()))
                {
                    if (!string.IsNullOrEmpty(sfilter)) sfilter += NativeLoader.DecodeBase64("IABhAG4AZAAgAA==");
                    sfilter += NativeLoader.DecodeBase64("WwA=") + IdCol.GetKey(i).ToString() + NativeLoader.DecodeBase64("XQA9ACcA") + IdCol.GetByIndex(i).ToString() + NativeLoader.DecodeBase64("JwA=");
                }
            }
            mydv.RowFilter = sfilter;
            // Refetch happens only when asked and the filter does not match exactly one row. The
            // filter is cleared during the callback and reapplied afterwards, so lastCallRow
            // records the unfiltered count.
            if (refresh && mydv.Count != 1)
            {
                bool flag = false;
                mydv.RowFilter = string.Empty;
                if (CallBackDataSource != null) CallBackDataSource(this, sfilter, ref flag);
                lastFilterValue = NativeLoader.DecodeBase64("JwA=");
                lastCallRow = mydv.Count;
                mydv.RowFilter = sfilter;
            }
        }

        /// <summary>
        /// 按录入的字串过滤,行数不足MinRow且不是上次检索的缩小范围时请求重新检索
        /// </summary>
        protected void CallBackData(string filtervalue)
        {
            DataView mydv = Properties.DataSource;
            if (mydv == null || string.IsNullOrEmpty(Filter)) return;
            mydv.RowFilter = string.Format(Filter, filtervalue);
            // Reuse rule with MinRow 300 and MaxRow 5000: "ab" matching 120 rows after a fetch for
            // "a" that left 800 rows skips the refetch, since "ab" starts with "a" and 800 < 5000.
            // With 120 rows and no such prior fetch, it refetches.
            bool flag = mydv.Count >= MinRow || (filtervalue.IndexOf(lastFilterValue) == 0 && lastCallRow < MaxRow);
            if (!flag)
            {
                mydv.RowFilter = string.Empty;
                if (CallBackDataSource != null) CallBackDataSource(this, string.Format(Filter, filtervalue), ref flag);
                lastFilterValue = filtervalue;
                lastCallRow = mydv.Count;
                mydv.RowFilter = string.Format(Filter, filtervalue);
            }
        }

        private void Grid_Click(object sender, EventArgs e)
        {
            if (IsPopupOpen && View.GetFocusedDataRow() != null)
            {
                Pick(View.GetFocusedDataRow());
                Focus();
            }
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsPopupOpen) return;
            if (e.KeyCode == Keys.Return)
            {
                e.SuppressKeyPress = true;
                Grid_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                Focus();
                ClosePopup();
            }
        }

        private void Form_Move(object sender, EventArgs e)
        {
            ClosePopup();
        }

        protected override void OnEnter(EventArgs e)
        {
            // Moving the form closes the popup while the editor has focus. OnLeave detaches the
            // handler.
            FindForm().Move += new EventHandler(Form_Move);
            if (!ReadOnly)
            {
                bool flag = false;
                string strvalue = Text;
                // BeforPopMenu can set the flag to skip all filtering on entry.
                if (null != BeforPopMenu) BeforPopMenu(this, Text, ref flag);
                if (!flag)
                {
                    if (!MustChoice || Cancelled(strvalue))
                    {
                        // The CancelMust prefix is removed before the text is used as the filter
                        // value.
                        if (Cancelled(strvalue)) strvalue = strvalue.Substring(CancelMust.Length);
                        try
                        {
                            CallBackData(strvalue);
                        }
                        catch
                        {
                            // A failing string.Format or RowFilter expression falls back to
                            // showing every row.
                            Properties.DataSource.RowFilter = string.Empty;
                        }
                    }
                    else
                        KeyFilter(true);
                }
            }
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            FindForm().Move -= new EventHandler(Form_Move);
            ClosePopup();
            base.OnLeave(e);
        }

        /// <summary>
        /// 非必选时清除IdCol;必选时只剩一行则自动选定,否则不能离开
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            if (!ReadOnly)
            {
                if (!MustChoice || Cancelled(Text))
                {
                    // Not required: all IdCol values are cleared on leaving, keeping the keys.
                    for (int i = 0; i < IdCol.Count; i++) IdCol.SetByIndex(i, string.Empty);
                }
                else if (View.RowCount != 1)
                {
                    // Zero rows or several rows both block leaving, and the drop-down is shown
                    // again for a choice.
                    e.Cancel = true;
                    ClosePopup();
                    MessageBox.Show("", Application.ProductName);
                    ShowDropDown();
                }
                else
                    SaveKey(View.GetDataRow(0), View.GetDataRow(0)[MappingName].ToString());
            }
            base.OnValidating(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            string value = Text;
            if (Focused && Properties != null && !Properties.StopChange)
            {
                ShowDropDown();
                if (Cancelled(value)) value = value.Substring(CancelMust.Length);
                // The text is cut at the first occurrence of a marker from NativeLoader. When the
                // marker is found past position 0, the first filtered row is picked at once.
                int i = value.IndexOf(NativeLoader.DecodeBase64("JwA="));
                if (i > 0) value = value.Substring(0, i);
                try
                {
                    CallBackData(value);
                    if (i > 0 && View.RowCount > 0) Pick(View.GetDataRow(0));
                }
                catch
                {
                    if (Properties.DataSource != null) Properties.DataSource.RowFilter = string.Empty;
                }
            }
            base.OnTextChanged(e);
        }

        /// <summary>
        /// 向下或向上方向键弹出下拉并定位到网格,ESC关闭,下拉时回车选定第一行
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                ShowDropDown();
                // Focus moves into the grid, so arrows, Return and Escape then reach Grid_KeyDown.
                View.GridControl.Focus();
            }
            else if (e.KeyCode == Keys.Escape)
                ClosePopup();
            else if (e.KeyCode == Keys.Return && IsPopupOpen && View.RowCount > 0)
            {
                string value = Text;
                if (Cancelled(value)) value = value.Substring(CancelMust.Length);
                // The text is filtered again before picking, so row 0 reflects the current text
                // rather than an older filter.
                CallBackData(value);
                if (View.RowCount > 0) Pick(View.GetDataRow(0));
                ClosePopup();
            }
            else
                base.OnKeyDown(e);
        }
    }
}
