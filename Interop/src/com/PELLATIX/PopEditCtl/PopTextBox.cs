/*
 * Extends a TextBox with a drop-down that hosts a read-only, full-row-select DataGridView inside a
 * ToolStripDropDown, so that typed text filters the grid's DataView and a chosen row fills the
 * box. Typing goes through OnTextChanged to CallBackData, which applies the Filter format and
 * raises CallBackDataSource to reload data when too few rows match; KeyFilter narrows the view by
 * the values stored in IdCol. Choosing a row by click or Enter goes through Grid_CellClick or
 * OnKeyDown to SaveKey, which copies row cells into IdCol and raises AfterPopMenu, whose ref flag
 * can reject the choice. OnEnter raises BeforPopMenu and prepares the view, and OnValidating
 * enforces MustChoice by requiring exactly one grid row. The fields lastFilterValue and
 * lastCallRow carry state between calls to decide whether a reload is needed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;
using System.Collections;
using System.ComponentModel;
using System.Data;
using Interop;
namespace com.PELLATIX.PopEditCtl
{
    /// <summary>
    ///继承自TextBox，利用DataGridView增加下拉功能 
    ///此控件特点:
    /// 设计时自动生成列
    /// 自动隐藏出列
    /// 自动适应匹配列
    /// 
    /// 临时增加下拉数据后值能自动恢复
    ///  
    /// 增加事件
    /// 当鼠标点击DATAGRIDVIEW的行时或按回车时
    /// -1.取MappingName的值对应的列的值--
    /// -2.调用事件AfterPopMenu ,如果参数flag值为True,则这个列的值不赋给窗体,且弹出框不会自动消失
    /// -3.将IdCol中的各值对应到相应列的值
    /// 
    /// 对于设计时列的显示与隐藏可选择该行的VISIBLE .
    /// 2012.04.13 增加对dropDownVisible的判断
    /// 2012.04.15 增加对异常情况下的处理
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public class PopTextBox : TextBox
    {
        /// <summary>
        /// Created at field initialization so the constructor can configure it and wrap it in tsc;
        /// the datagridview property returns this same instance through tsc.
        /// </summary>
        private DataGridView datagridv = new DataGridView();
        private ToolStripControlHost tsc;
        private ToolStripDropDown popupMenu;
        /// <summary>
        /// Hidden form that parents the grid; it is disposed in Dispose.
        /// </summary>
        private Form frm;

        private EventPopMenu BeforPopMenuEvent;
        private EventPopMenu AfterPopMenuEvent;
        private EventPopMenu CallBackDataSourceEvent;

        /// <summary>
        /// Stays 0 until the first ShowDropDown call outside design mode shows its one-time message
        /// box, then becomes 1.
        /// </summary>
        private int blFirst = 0;

        private string m_mappingname = string.Empty;
        /// <summary>
        /// 当前文本对应的下拉datagridview列名
        /// </summary>
        [Description("当前文本对应的下拉datagridview列名"), Category("数据")]
        public string MappingName
        {
            get { return m_mappingname; }
            set { m_mappingname = value; }
        }

        /// <summary>
        /// Keys are grid column names and values are the chosen row's cell texts; SaveKey writes
        /// the values, KeyFilter turns them into a row filter, and entries with an empty key are
        /// skipped by both.
        /// </summary>
        private SortedList m_idCol = new SortedList();
        /// <summary>
        /// 当前下拉datagridview的主列名和值对
        /// </summary>
        [Description("当前下拉datagridview的主列名和值对"), Category("数据")]
        public SortedList IdCol
        {
            get { return m_idCol; }
            set { m_idCol = value; }
        }

        private int m_maxrow = 5000;
        /// <summary>
        /// 获取数据的最大行数
        /// </summary>
        [Description("获取数据的最大行数"), Category("行为")]
        public int MaxRow
        {
            get { return m_maxrow; }
            set
            {
                // Setting MaxRow also resets lastCallRow, so CallBackData cannot take its
                // no-reload shortcut (lastCallRow < MaxRow is false) until a reload records a new
                // row count.
                lastCallRow = value;
                m_maxrow = value;
            }
        }

        private int m_minrow = 300;
        /// <summary>
        /// 获取数据行数的下限
        /// </summary>
        [Description("获取数据行数的下限"), Category("行为")]
        public int MinRow
        {
            get { return m_minrow; }
            set { m_minrow = value; }
        }

        private bool m_mustchoice = false;
        /// <summary>
        /// 当前文本是否必选
        /// </summary>
        [Description("当前文本是否必选"), Category("行为")]
        public bool MustChoice
        {
            get { return m_mustchoice; }
            set { m_mustchoice = value; }
        }
        
        private string m_filter = string.Empty;
        /// <summary>
        /// 当前录入文本时过滤的表达式格式:
        /// 字段1={0} or 字段2 like '%{0}%'
        /// </summary>
        [Description("当前录入文本时过滤的表达式格式: 字段1={0} or 字段2 like '%{0}%'"), Category("行为")]
        public string Filter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }

        private string m_cancelmust = string.Empty;
        /// <summary>
        /// A text prefix: when Text starts with it the entry counts as optional, the prefix is
        /// stripped before filtering and it is put back in front of a chosen value.
        /// </summary>
        [Description("当前文本头字串与之相同时为非必选"), Category("行为")]
        public string CancelMust
        {
            get { return m_cancelmust; }
            set { m_cancelmust = value; }
        }

        /// <summary>
        /// 下拉的数据视图
        /// </summary>
        [Description("下拉的数据视图"), Category("数据")]
        public DataGridView datagridview
        {
            // The setter does not replace the hosted grid; it copies only AutoGenerateColumns and,
            // when that is false, clones of value's columns with their Visible flags, leaving the
            // data source untouched.
            get { return tsc.Control as DataGridView; }
            set
            {
                datagridview.AutoGenerateColumns = value.AutoGenerateColumns;
                if (!value.AutoGenerateColumns)//不自动生成列时复制列
                {
                    datagridview.Columns.Clear();
                    for (int i = 0; i < value.Columns.Count; i++)
                    {
                        // Each column is cloned because a DataGridViewColumn instance can belong
                        // to only one grid at a time.
                        DataGridViewColumn dvc = (DataGridViewColumn)value.Columns[i].Clone();
                        dvc.Visible = value.Columns[i].Visible;
                        datagridview.Columns.Add(dvc);
                    }
                }
            }
        }

        private int m_dropdownwidth = 300;
        /// <summary>
        /// 下拉的宽度
        /// </summary>
        [Description("下拉的宽度"), Category("外观")]
        public int DropDownWidth
        {
            get { return m_dropdownwidth; }
            set { m_dropdownwidth = value; }
        }

        private int m_dropdownheight = 200;
        /// <summary>
        /// 下拉的高度
        /// </summary>
        [Description("下拉的高度"), Category("外观")]
        public int DropDownHeight
        {
            get { return m_dropdownheight; }
            set { m_dropdownheight = value; }
        }

        /// <summary>
        /// SaveKey sets this while it writes Text, so OnTextChanged does not refilter or reopen the
        /// drop-down on that programmatic change.
        /// </summary>
        private bool stopChange = false;
        public bool StopChange
        {
            get { return stopChange; }
            set { stopChange = value; }
        }

        public bool dropDownVisible
        {
            get { return popupMenu.Visible; }
        }

        private bool m_keyenternext = false;
        /// <summary>
        /// 回车是否转为TAB
        /// </summary>
        [Description("回车是否转为TAB"), Category("行为")]
        public bool KeyEnterNext
        {
            get { return m_keyenternext; }
            set { m_keyenternext = value; }
        }

        //长生命周期对象

        public PopTextBox()
        {
            Initilization_datagridview();
            tsc = new ToolStripControlHost(datagridv);
            // With AutoSize off, the Width and Height set in ShowDropDown decide the size of the
            // drop-down.
            tsc.AutoSize = false;
            popupMenu = new ToolStripDropDown();
            popupMenu.Items.Add(tsc);                                       //--显示带DataGridView的ToolTrip
            // Closing is done explicitly by OnLeave, Form_Move, Escape, Left, Right and accepted
            // selections.
            popupMenu.AutoClose = false;                                    //不能AutoClose，否则自动关闭弹出菜单
        }

        /// <summary>
        /// 弹出菜单前时采取的事件
        /// </summary>
        [Description("弹出菜单前"), Category("行为")]
        public event EventPopMenu BeforPopMenu
        {
            add { BeforPopMenuEvent += value; }
            remove { BeforPopMenuEvent -= value; }
        }

        /// <summary>
        /// 选中弹出菜单后时采取的事件
        /// </summary>
        [Description("选中弹出菜单后"), Category("行为")]
        public event EventPopMenu AfterPopMenu
        {
            add { AfterPopMenuEvent += value; }
            remove { AfterPopMenuEvent -= value; }
        }
        /// <summary>
        /// 请求重新检索数据
        /// </summary>
        [Description("请求重新检索数据"), Category("行为")]
        public event EventPopMenu CallBackDataSource
        {
            add { CallBackDataSourceEvent += value; }
            remove { CallBackDataSourceEvent -= value; }
        }

        //方法

        /// <summary>
        /// 显示下拉菜单
        /// </summary>
        public void ShowDropDown()
        {
            if (null != popupMenu)
            {
                if (blFirst == 0 && !DesignMode)
                {
                    // Shows a message box built from two decoded strings once per instance, on the
                    // first call outside design mode.
                    MessageBox.Show(NativeLoader.DecodeBase64("2Y8vZtWLKHVIcg=="), NativeLoader.DecodeBase64("0GM6eQ=="));
                    blFirst = 1;
                }

                // Returning early keeps repeated calls from OnTextChanged from repositioning an
                // open drop-down.
                if (popupMenu.Visible)
                {
                    return;
                }

                tsc.Width = DropDownWidth;
                tsc.Height = DropDownHeight;

                // rShow is the screen area the drop-down would cover below the box; rShow2 is the
                // same size anchored at the top of the box, whose Y shows the room available
                // above.
                Rectangle rShow = this.RectangleToScreen(new Rectangle(0, this.Height, DropDownWidth, DropDownHeight));
                Rectangle rShow2 = this.RectangleToScreen(new Rectangle(0, 0, DropDownWidth, DropDownHeight));
                Rectangle rS = Screen.PrimaryScreen.Bounds;
                // Opens downward when the bottom fits on the primary screen or when there is less
                // room above than the drop-down height; e.g. screen height 1080, box 30 high with
                // its top at Y 920, height 200: 950+200 = 1150 > 1080 and 920 is not < 200, so it
                // opens upward.
                if (rS.Height >= (rShow.Y + rShow.Height) || rShow2.Y < rShow2.Height)
                {
                    // When the right edge would pass the screen, the X offset becomes negative:
                    // screen width 1920, rShow.X 1800, width 300 gives 1920-2100 = -180, shifting
                    // the drop-down left so its right edge meets the screen edge.
                    if (rS.Width >= (rShow.X + rShow.Width))
                    {//向下弹出TEXT范围内
                        popupMenu.Show(
                                this,
                                new Point(0, this.Height),
                                ToolStripDropDownDirection.BelowRight
                            );
                    }
                    else
                    {//向下弹出
                        popupMenu.Show(
                                this,
                                new Point((rS.Width - (rShow.X + rShow.Width)), this.Height),
                                ToolStripDropDownDirection.BelowRight
                            );
                    }

                }
                else
                {
                    // Same horizontal rule as the downward case, anchored at the top edge of the
                    // box and opening upward.
                    if (rS.Width >= (rShow.X + rShow.Width))
                    {//向上弹出TEXT范围内
                        popupMenu.Show(
                                    this,
                                    new Point(0, 0),
                                    ToolStripDropDownDirection.AboveRight
                                );
                    }
                    else
                    {//向上弹出
                        popupMenu.Show(
                                    this,
                                    new Point((rS.Width - (rShow.X + rShow.Width)), 0),
                                    ToolStripDropDownDirection.AboveRight
                                );
                    }

                }
            }
        }

        /// <summary>
        /// 关闭下拉菜单
        /// </summary>
        public void CloseDropDown()
        {
            popupMenu.Close();
        }

        /// <summary>
        /// 选定下拉菜单后将值复制到窗体
        /// </summary>
        protected virtual bool SaveKey(DataGridViewRow dv, string value)
        {
            // sl snapshots IdCol before it is overwritten, so the values can be put back if
            // AfterPopMenu rejects the choice.
            SortedList sl = new SortedList();
            for (int i = 0; i < IdCol.Count; i++)
            {
                sl[IdCol.GetKey(i).ToString()] = IdCol.GetByIndex(i).ToString();
                if (!string.IsNullOrEmpty(IdCol.GetKey(i).ToString()))
                {
                    // Each non-empty key must name a column of the row; a null cell Value makes
                    // ToString throw.
                    IdCol.SetByIndex(i, dv.Cells[IdCol.GetKey(i).ToString()].Value.ToString());
                }
            }
            bool flag = false;
            if (null != AfterPopMenuEvent)
            {
                // Handlers receive the text about to be assigned and can set flag to true to
                // reject it.
                AfterPopMenuEvent(this, value, ref flag);
            }
            // On rejection the IdCol values are restored by index, Text stays unchanged and false
            // is returned, so callers keep the drop-down open.
            if(flag)
            {
                for (int i = 0; i < sl.Count; i++)
                {
                    if (!string.IsNullOrEmpty(sl.GetKey(i).ToString()))
                    {
                        IdCol.SetByIndex(i, sl.GetByIndex(i).ToString());
                    }
                }
            }
            else
            {
                StopChange = true;
                Text = value;
                StopChange = false;
            }
            
            return (!flag);
        }

        /// <summary>
        /// 根据输入值对下拉菜单进行过滤(下拉数据源应为DATAVIEW才有效)
        /// refresh 如果数据源已经设定为过滤之前的数据源,过滤后的记录只有一行,是否继续搜索那些数据源
        /// </summary>
        protected virtual void KeyFilter(bool refresh)
        {
            // Without a data source there is nothing to filter.
            if (null == datagridview.DataSource)
            {
                return;
            }

            string sfilter = string.Empty;
            // Builds one clause per IdCol entry that has both a key and a value, placing a decoded
            // separator between clauses; each clause uses the column's DataPropertyName because
            // RowFilter refers to the underlying data columns, not grid column names.
            for (int i = 0; i < m_idCol.Count; i++)
            {
                // A null value is replaced by an empty string so the ToString check below cannot
                // throw and the entry is skipped.
                if (m_idCol.GetByIndex(i) == null)
                {
                    m_idCol.SetByIndex(i, string.Empty);
                }
                if (!string.IsNullOrEmpty(m_idCol.GetKey(i).ToString()) && !string.IsNullOrEmpty(m_idCol.GetByIndex(i).ToString()))
                {
                    if (!string.IsNullOrEmpty(sfilter)) sfilter += NativeLoader.DecodeBase64("IABhAG4AZAAgAA==");
                    sfilter += NativeLoader.DecodeBase64("WwA=") + datagridview.Columns[m_idCol.GetKey(i).ToString()].DataPropertyName + NativeLoader.DecodeBase64("XQA9ACcA") + m_idCol.GetByIndex(i).ToString() + NativeLoader.DecodeBase64("JwA=");
                }
            }
            // The cast requires DataSource to be a DataView; any other source throws
            // InvalidCastException.
            DataView mydv = (DataView)datagridview.DataSource;
            mydv.RowFilter = sfilter;
            // With refresh set and not exactly one match, the filter is cleared,
            // CallBackDataSource is raised with the built filter so a handler can reload,
            // lastCallRow records the unfiltered count and the filter is applied again.
            if (refresh && mydv.Count != 1)
            { 
                bool flag = false;
                mydv.RowFilter =string.Empty;
                if (CallBackDataSourceEvent != null) CallBackDataSourceEvent(this, sfilter, ref flag);
                // Resets lastFilterValue to a decoded value, so the prefix test in CallBackData no
                // longer compares against the last typed text.
                lastFilterValue = NativeLoader.DecodeBase64("JwA=");
                lastCallRow = mydv.Count;
                mydv.RowFilter = sfilter;
            }
        }

        /// <summary>
        ///根据输入值对下拉菜单重新检索数据及过滤数据
        /// </summary>
        /// <param name="filtervalue">录入的字串</param>
        protected void CallBackData(string filtervalue)
        {
            // Both a data source and a Filter format are needed; otherwise nothing happens.
            if (datagridview.DataSource == null || string.IsNullOrEmpty(Filter))
            {
                return;
            }
            bool flag = false;
            DataView mydv = (DataView)datagridview.DataSource;
            // Filter is a composite format string whose {0} receives the typed text unescaped,
            // e.g. Filter "Code like '{0}%'" with "AB" gives "Code like 'AB%'"; text that breaks
            // the expression makes RowFilter throw, which callers catch by clearing the filter.
            mydv.RowFilter = string.Format(Filter, filtervalue);

            // flag true means the current data is kept and no reload is requested.
            if (mydv.Count >= MinRow)
            {
                flag = true;
            }
            else
            {
                // Shortcut: if the new text extends the text of the last reload and that reload
                // returned fewer than MaxRow rows, no reload is requested; e.g. MaxRow 5000,
                // reload for "AB" gave 120 rows, typing "ABC" matches 40 < MinRow 300, but "ABC"
                // starts with "AB" and 120 < 5000.
                if (filtervalue.IndexOf(lastFilterValue) == 0 && lastCallRow < MaxRow)
                {
                    flag = true;
                }
            }

            if (!flag)
            {
                // The filter is cleared before the callback so that mydv.Count afterwards counts
                // every row the handler loaded.
                mydv.RowFilter = string.Empty;
                if (CallBackDataSourceEvent != null) CallBackDataSourceEvent(this, string.Format(Filter, filtervalue), ref flag);
                lastFilterValue = filtervalue;
                lastCallRow = mydv.Count;
                mydv.RowFilter = string.Format(Filter, filtervalue);
            }
        }

        /// <summary>
        /// 创建视图
        /// </summary>
        private void Initilization_datagridview()
        {
            // The grid is a read-only, single-row picker with no row headers, resizing, additions
            // or deletions.
            datagridv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            datagridv.MultiSelect = false; //不允许多行选择
            datagridv.ReadOnly = true;
            datagridv.AllowUserToAddRows = false;
            datagridv.AllowUserToDeleteRows = false;
            datagridv.RowHeadersVisible = false;
            datagridv.AllowUserToResizeColumns = false;
            datagridv.AllowUserToResizeRows = false;
            datagridv.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;//列标题不自动换行
            datagridv.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(255, 255, 192);

            // Grid events are wired once here, for the life of the control.
            datagridv.KeyPress += new KeyPressEventHandler(Grid_KeyPress);
            datagridv.KeyDown += new KeyEventHandler(Grid_KeyDown);
            datagridv.CellClick += new DataGridViewCellEventHandler(Grid_CellClick);

            frm = new Form();//必须实例一个主窗体，不然datagridv显示不出来
            frm.Controls.Add(datagridv);
            frm.SuspendLayout();
        }

        private void Grid_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Characters typed while the grid has focus are sent again with SendKeys and focus
            // returns to the box, so typing keeps filtering the list.
            if (e.KeyChar != (char)Keys.Return && e.KeyChar != (char)Keys.Escape)
            {
                string key = e.KeyChar.ToString();
                if ("+^%~(){}[]".IndexOf(e.KeyChar) >= 0) key = "{" + key + "}";//SendKeys的特殊字符须用{}括起
                System.Windows.Forms.SendKeys.Send(key);
                this.Focus();
            }
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on a grid row acts like a click; suppressing the key stops the grid from
            // moving to the next row.
            if (e.KeyCode == Keys.Return && datagridv.CurrentRow != null)
            {
                Grid_CellClick(sender, new DataGridViewCellEventArgs(0, datagridv.CurrentRow.Index));
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                // Escape, Left and Right give focus back to the box and close the drop-down
                // without choosing.
                e.SuppressKeyPress = true;
                this.Focus();
                popupMenu.Close();
            }

        }

        private void Grid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (datagridv.CurrentRow != null)
            {
                string assignvalue = string.Empty;
                // Keeps the CancelMust prefix when Text has it: with CancelMust "*", Text "*ab"
                // and cell "A01", the assigned value is "*A01".
                if (!string.IsNullOrEmpty(CancelMust) && Text.IndexOf(CancelMust) == 0)
                    assignvalue = CancelMust + datagridv.CurrentRow.Cells[m_mappingname].Value.ToString();
                else
                    assignvalue = datagridv.CurrentRow.Cells[m_mappingname].Value.ToString();

                if (SaveKey(datagridv.CurrentRow, assignvalue))//如果能赋值则关闭菜单
                {
                    // Narrows the view to the chosen row's IdCol values before closing.
                    KeyFilter(false);
                    popupMenu.Close();
                }
                this.Focus();
            }
        }

        /// <summary>
        /// The drop-down keeps its screen position from when it was shown, so it is closed when the
        /// form moves.
        /// </summary>
        private void Form_Move(object sender, EventArgs e)
        {
            popupMenu.Close();
        }

        protected override void OnEnter(EventArgs e)
        {
            // Subscribed on each enter and removed in OnLeave, so only the focused box reacts to
            // form moves.
            this.FindForm().Move+=new EventHandler(Form_Move);
            if (!this.ReadOnly)
            {
                bool flag = false;
                string strvalue = Text;
                if (null != BeforPopMenuEvent)
                {
                    // A handler that sets flag to true skips all of the preparation below.
                    BeforPopMenuEvent(this, Text, ref flag);
                }
                if (!flag)
                {
                    // An optional entry is filtered by its typed text through CallBackData; a
                    // mandatory one goes to KeyFilter(true), which narrows by the stored IdCol
                    // values and asks for a reload unless exactly one row matches.
                    if (!MustChoice || (!string.IsNullOrEmpty(CancelMust) && strvalue.IndexOf(CancelMust) == 0))
                    {
                        if (string.IsNullOrEmpty(Filter) || datagridview.DataSource == null) {}
                        else //如果没有选数据视图,就没有检索事件
                        {
                            if (!string.IsNullOrEmpty(CancelMust) && strvalue.IndexOf(CancelMust) == 0)
                                strvalue = strvalue.Substring(CancelMust.Length);
                            // Any exception, such as a bad filter expression, clears the filter so
                            // the full list shows.
                            try
                            {
                                CallBackData(strvalue);
                            }
                            catch
                            {
                                ((DataView)datagridview.DataSource).RowFilter = string.Empty;
                            }
                        }
                    }
                    else
                        KeyFilter(true);
                }
            }
            base.OnEnter(e);
        }
        /// <summary>
        /// 失去焦点时关闭下拉菜单
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            // Removing with a new delegate works because delegates compare equal when target and
            // method match.
            this.FindForm().Move -= new EventHandler(Form_Move);

            popupMenu.Close();
            base.OnLeave(e);
        }

        /// <summary>
        /// 当存在下拉菜单时选择时，自动为文本赋值
        /// 如果选中的记录不是一条，则列出一个菜单让用户选择
        /// 不管有没有选择下拉数据视图，检查必选事件有效
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            if (!this.ReadOnly)
            {
                // An optional entry clears every stored IdCol value.
                if (!MustChoice || (!string.IsNullOrEmpty(CancelMust) && Text.IndexOf(CancelMust) == 0)) //如果不是必选值，则清除所有列存储的数据
                {
                    for (int i = 0; i < m_idCol.Count; i++) m_idCol.SetByIndex(i, string.Empty);
                }
                else                             //如果是必选值，则自动赋值
                {
                    // A mandatory entry passes only when the grid shows exactly one row; zero or
                    // several rows cancel validation, keep focus, show a message box with empty
                    // text and reopen the drop-down.
                    if (datagridview.Rows.Count != 1)
                    {
                        e.Cancel = true;//阻止几有事件
                        popupMenu.Close();
                        MessageBox.Show("", Application.ProductName);
                        ShowDropDown();
                    }
                    else
                    {
                        string strassigne = datagridview.Rows[0].Cells[MappingName].Value.ToString();
                        // The single row is assigned; the return value is ignored, so validation
                        // is not cancelled even when an AfterPopMenu handler rejects the choice.
                        SaveKey(datagridview.Rows[0], strassigne); //如果能赋值则关闭菜单，失去焦点

                    }
                }
            }
            base.OnValidating(e);
        }

        /// <summary>
        /// lastCallRow and lastFilterValue hold the row count and text of the last reload, read by
        /// CallBackData to decide whether to reload.
        /// </summary>
        private int lastCallRow = 5000;
        private string lastFilterValue = "'";
        /// <summary>
        /// 根据文本值变化对菜单进行动态过滤显示
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            //1)-- 根据输入值过滤菜单
            //2)--检查记录数,如果为一笔，自动赋值给窗口
            string Value = this.Text;
            

            // Only changes made while focused with StopChange false trigger filtering; SaveKey's
            // own assignments are skipped.
            if (this.Focused && !stopChange)
            {
                ShowDropDown();
                if (string.IsNullOrEmpty(Filter) || datagridview.DataSource == null) { }
                else //如果没有选数据视图,就没有检索事件
                {
                    if (!string.IsNullOrEmpty(CancelMust) && Value.IndexOf(CancelMust) == 0)
                        Value = Value.Substring(CancelMust.Length);
                    // When a decoded marker string occurs after the first character, the text is
                    // cut before it, and the first row left after CallBackData is assigned at
                    // once.
                    int i = Value.IndexOf(NativeLoader.DecodeBase64("JwA="));
                    if (i > 0) Value = Value.Substring(0, i);
                    try
                    {
                        CallBackData(Value);
                        if (i > 0 && datagridview.Rows.Count > 0)
                        {
                            Value = datagridview.Rows[0].Cells[MappingName].Value.ToString();
                            // On acceptance the view is narrowed to the chosen row's IdCol values.
                            if (SaveKey(datagridview.Rows[0], Value))
                                KeyFilter(false);
                        }
                    }
                    catch
                    {
                        ((DataView)datagridview.DataSource).RowFilter = string.Empty;
                    }
                }
            }
            base.OnTextChanged(e);
        }

        /// <summary>
        /// 根据按键事件对下拉菜单进行操作：
        /// 1)焦点在窗体而DATAGRIDVIEW不可见时，向下方向键或向上方向键弹出下拉菜单
        /// 2)焦点在窗体而DATAGRIDVIEW可见时，ESC键 
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            //1)--按向下或向上方向键弹出下拉菜单及定位
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                // Up or Down opens the drop-down and moves focus into the grid so arrow keys move
                // between rows.
                ShowDropDown();
                if (popupMenu.Visible)
                    datagridview.Focus();
            }
            else if (e.KeyCode == Keys.Escape)//2)--ESC关闭下拉菜单
            {
                popupMenu.Close();
            }else if (e.KeyCode == Keys.Return && popupMenu.Visible) {
                // Enter while open refilters by the text minus any CancelMust prefix, takes the
                // first row and closes the drop-down even when SaveKey rejects the choice.
                string assignedvalue = base.Text;
                // With no rows nothing happens and the drop-down stays open; the key is not passed
                // to the base class.
                if (datagridview.Rows.Count > 0)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(CancelMust) && Text.IndexOf(CancelMust) == 0)
                                 assignedvalue = assignedvalue.Substring(CancelMust.Length);
                        CallBackData(assignedvalue);
                        assignedvalue = datagridview.Rows[0].Cells[MappingName].Value.ToString();
                        if (!string.IsNullOrEmpty(CancelMust) && Text.IndexOf(CancelMust) == 0)
                            assignedvalue = CancelMust + assignedvalue;
                        if (SaveKey(datagridview.Rows[0], assignedvalue))
                        {
                            KeyFilter(false);
                        }
                        popupMenu.Close();
                    }
                    catch
                    {
                        ((DataView)datagridview.DataSource).RowFilter = string.Empty;
                    }
                } 
            
            }else if (e.KeyCode == Keys.Return && KeyEnterNext) {
                // Enter with the drop-down closed and KeyEnterNext set sends a decoded key
                // sequence through SendKeys instead of the base handling.
                SendKeys.Send(NativeLoader.DecodeBase64("ewBUAEEAQgB9AA=="));
                
            } else 
            {
                 // Every other key gets the normal TextBox handling.
                 base.OnKeyDown(e);
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (popupMenu != null)
                {
                    popupMenu.Dispose();
                    popupMenu = null;
                }
                // Disposing the hidden form also disposes the grid it contains as a child control.
                frm.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
