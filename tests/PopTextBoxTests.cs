/*
 * Drives a PopTextBox on a shown form through Ui and checks its filtering, picking, MustChoice and
 * key handling against six fruits. Each test gets a fresh box whose grid shows an empty copy of
 * the fruits. The CallBackDataSource handler refills that copy with at most MaxRow rows matching
 * the expression it gets, and records every expression in calls. Type shows the box with a second
 * text box to leave to, focuses the box and types, then returns the panel that the test disposes.
 * Ui.Boxes counts the message boxes Ui's timer closed, so a rise of one means one message
 * appeared.
 */
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using com.PELLATIX.PopEditCtl;
using Xunit;

namespace Tests
{
    public class PopTextBoxTests
    {
        /// <summary>
        /// The codes run C1 to C6 in the order apple, apricot, banana, cherry, lemon, melon, so
        /// banana is C3.
        /// </summary>
        readonly DataTable full = Ui.Fruits();
        readonly DataTable shown;
        readonly PopTextBox box = new PopTextBox();
        readonly TextBox other = new TextBox();
        readonly List<string> calls = new List<string>();

        public PopTextBoxTests()
        {
            shown = full.Clone();
            box.datagridview.DataSource = new DataView(shown);
            box.Filter = "name like '%{0}%'";
            box.MappingName = "name";
            box.IdCol["code"] = string.Empty;
            box.MinRow = 2;
            box.MaxRow = 4;
            box.CallBackDataSource += delegate (object sender, string item, ref bool ReStr)
            {
                calls.Add(item);
                shown.Clear();
                foreach (DataRow row in full.Select(item))
                    if (shown.Rows.Count < box.MaxRow) shown.ImportRow(row);
            };
        }

        DataView View
        {
            get { return (DataView)box.datagridview.DataSource; }
        }

        Panel Type(string text)
        {
            Panel panel = Ui.Show(box, other);
            box.Focus();
            Ui.Pump();
            Ui.Type(box, text);
            return panel;
        }

        DataGridView Grid
        {
            get { return box.datagridview; }
        }

        /// <summary>
        /// Focusing with empty text calls back with name like '%%', which fills the copy with
        /// apple, apricot, banana and cherry (MaxRow 4). '%an%' leaves only banana there, one row
        /// under MinRow 2, and the second call with '%an%' finds only banana in the full table too.
        /// </summary>
        [Fact]
        public void TypingOpensTheDropDownFilteredAfterTheNotice()
        {
            int boxes = Ui.Boxes;
            using (Type("an"))
            {
                Assert.Equal(boxes + 1, Ui.Boxes);
                Assert.True(box.dropDownVisible);
                Assert.Equal("name like '%an%'", View.RowFilter);
                Assert.Equal(new[] { "name like '%%'", "name like '%an%'" }, calls);
                Assert.Equal(1, Grid.Rows.Count);
                Assert.Equal("banana", Grid.Rows[0].Cells["name"].Value);
            }
        }

        /// <summary>
        /// With MaxRow 5, the first call loads apple to lemon. Typing e keeps apple, cherry and
        /// lemon, so there is no call. em leaves lemon alone and calls back. That refill held one
        /// row, under MaxRow, so emo filters without a call.
        /// </summary>
        [Fact]
        public void NarrowingTextUnderMaxRowFiltersWithoutCallBack()
        {
            box.MaxRow = 5;
            using (Type("e"))
            {
                Assert.Equal(new[] { "name like '%%'" }, calls);
                Ui.Type(box, "m");
                Assert.Equal(new[] { "name like '%%'", "name like '%em%'" }, calls);
                Ui.Type(box, "o");
                Assert.Equal(2, calls.Count);
                Assert.Equal("lemon", Grid.Rows[0].Cells["name"].Value);
            }
        }

        /// <summary>
        /// Enter on the grid picks its current row, banana. Its code C3 goes to IdCol, and the list
        /// is then filtered to that code.
        /// </summary>
        [Fact]
        public void EnterOnAGridRowPicksItAndFiltersToItsKey()
        {
            using (Type("an"))
            {
                Ui.Key(Grid, Keys.Return);
                Assert.Equal("banana", box.Text);
                Assert.Equal("C3", box.IdCol["code"]);
                Assert.False(box.dropDownVisible);
                Assert.Equal(1, View.Count);
                Assert.Equal("C3", View[0]["code"]);
            }
        }

        /// <summary>
        /// ap leaves apple and apricot, and Enter in the box takes the first. After the text is
        /// cleared, ch leaves only cherry, and the quote typed after it picks cherry, so the text
        /// is cherry without the quote.
        /// </summary>
        [Fact]
        public void EnterInTheBoxPicksTheFirstRowAndAQuotePicksToo()
        {
            using (Type("ap"))
            {
                Ui.Key(box, Keys.Return);
                Assert.Equal("apple", box.Text);
                box.Text = string.Empty;
                Ui.Type(box, "ch'");
                Assert.Equal("cherry", box.Text);
                Assert.Equal("C4", box.IdCol["code"]);
            }
        }

        /// <summary>
        /// The handler already sees the new pick and its code, banana/C3; setting ReStr undoes
        /// them, so the typed text, the earlier code C1 and the open drop-down remain.
        /// </summary>
        [Fact]
        public void AfterPopMenuVetoKeepsTextAndOldKeysAndTheDropDown()
        {
            box.IdCol["code"] = "C1";
            string seen = null;
            box.AfterPopMenu += delegate (object sender, string item, ref bool ReStr)
            {
                seen = item + "/" + box.IdCol["code"];
                ReStr = true;
            };
            using (Type("an"))
            {
                Ui.Key(Grid, Keys.Return);
                Assert.Equal("banana/C3", seen);
                Assert.Equal("an", box.Text);
                Assert.Equal("C1", box.IdCol["code"]);
                Assert.True(box.dropDownVisible);
            }
        }

        /// <summary>
        /// With MustChoice and a code already in IdCol, entering the box passes its text to
        /// BeforPopMenu, makes one callback and shows only the row with that code.
        /// </summary>
        [Fact]
        public void EnteringAMustChoiceBoxFiltersToItsKeysAndCallsBack()
        {
            box.MustChoice = true;
            box.IdCol["code"] = "C3";
            List<string> before = new List<string>();
            box.BeforPopMenu += delegate (object sender, string item, ref bool ReStr) { before.Add(item); };
            box.Text = "banana";
            using (Type(string.Empty))
            {
                Assert.Equal(new[] { "banana" }, before);
                Assert.Equal(1, calls.Count);
                Assert.Equal(1, View.Count);
                Assert.Equal("C3", View[0]["code"]);
            }
        }

        /// <summary>
        /// A BeforPopMenu that sets ReStr stops the entry handling before any callback.
        /// </summary>
        [Fact]
        public void BeforPopMenuFlagSkipsTheFilter()
        {
            box.BeforPopMenu += delegate (object sender, string item, ref bool ReStr) { ReStr = true; };
            using (Type(string.Empty))
                Assert.Empty(calls);
        }

        /// <summary>
        /// Leaving after an takes banana, the only row, and lets focus go. Typing p then makes
        /// bananap, which matches nothing, so leaving shows one message, keeps focus in the box and
        /// reopens the drop-down.
        /// </summary>
        [Fact]
        public void LeavingAMustChoiceBoxPicksTheOnlyRowOrStaysWithAMessage()
        {
            box.MustChoice = true;
            using (Type("an"))
            {
                other.Focus();
                Ui.Pump();
                Assert.Equal("C3", box.IdCol["code"]);
                Assert.True(other.Focused);
                box.Focus();
                Ui.Type(box, "p");
                int boxes = Ui.Boxes;
                other.Focus();
                Ui.Pump();
                Assert.Same(box, box.FindForm().ActiveControl);
                Assert.Equal(boxes + 1, Ui.Boxes);
                Assert.True(box.dropDownVisible);
            }
        }

        /// <summary>
        /// The * prefix is dropped from the filter but kept in the picked text; on leaving, the
        /// prefix lets focus go and clears the code.
        /// </summary>
        [Fact]
        public void CancelMustPrefixIsFilteredOffKeptOnPickAndClearsKeysOnLeave()
        {
            box.MustChoice = true;
            box.CancelMust = "*";
            using (Type("*an"))
            {
                Assert.Equal("name like '%an%'", View.RowFilter);
                Ui.Key(Grid, Keys.Return);
                Assert.Equal("*banana", box.Text);
                Assert.Equal("C3", box.IdCol["code"]);
                other.Focus();
                Ui.Pump();
                Assert.True(other.Focused);
                Assert.Equal(string.Empty, box.IdCol["code"]);
            }
        }

        /// <summary>
        /// Escape closes the drop-down, and Down opens it and focuses the grid. A character typed
        /// in the grid goes into the box's text and focus returns to the box. Escape in the grid
        /// closes the drop-down, and it stays closed after Up in the box and Right in the grid.
        /// </summary>
        [Fact]
        public void KeysOpenFocusAndCloseTheDropDown()
        {
            using (Type("n"))
            {
                Ui.Key(box, Keys.Escape);
                Assert.False(box.dropDownVisible);
                Ui.Key(box, Keys.Down);
                Assert.True(box.dropDownVisible);
                Assert.True(Grid.Focused);
                Ui.Type(Grid, "a");
                Assert.Equal("na", box.Text);
                Assert.True(box.Focused);
                Ui.Key(Grid, Keys.Escape);
                Assert.False(box.dropDownVisible);
                Ui.Key(box, Keys.Up);
                Ui.Key(Grid, Keys.Right);
                Assert.False(box.dropDownVisible);
            }
        }

        /// <summary>
        /// With KeyEnterNext, the box's KeyDown subscribers see exactly one key, Tab, for the Enter
        /// sent.
        /// </summary>
        [Fact]
        public void KeyEnterNextTurnsEnterIntoTab()
        {
            box.KeyEnterNext = true;
            List<Keys> keys = new List<Keys>();
            box.KeyDown += delegate (object sender, KeyEventArgs e) { keys.Add(e.KeyCode); };
            using (Type(string.Empty))
            {
                Ui.Key(box, Keys.Return);
                Assert.Equal(Keys.Tab, Assert.Single(keys));
            }
        }

        /// <summary>
        /// The layout grid's columns (code hidden, header Name) and DropDownWidth and
        /// DropDownHeight are taken over, and the drop-down opens below the box. Moving the form to
        /// 100 pixels above the screen's bottom closes it, and Down then opens it above the box.
        /// </summary>
        [Fact]
        public void LayoutColumnsAndSizeAreTakenAndTheDropDownOpensBelowOrAbove()
        {
            DataGridView layout = new DataGridView();
            layout.AutoGenerateColumns = false;
            layout.Columns.Add("code", "Code");
            layout.Columns.Add("name", "Name");
            layout.Columns[0].DataPropertyName = "code";
            layout.Columns[1].DataPropertyName = "name";
            layout.Columns[0].Visible = false;
            box.datagridview = layout;
            box.DropDownWidth = 250;
            box.DropDownHeight = 120;
            using (Panel panel = Type("a"))
            {
                Assert.Equal(new[] { "code", "name" }, new[] { Grid.Columns[0].Name, Grid.Columns[1].Name });
                Assert.False(Grid.Columns[0].Visible);
                Assert.Equal("Name", Grid.Columns[1].HeaderText);
                Assert.Equal(250, Grid.Width);
                Assert.Equal(120, Grid.Height);
                Assert.True(Grid.PointToScreen(Point.Empty).Y >= box.PointToScreen(Point.Empty).Y + box.Height);
                panel.FindForm().Top = Screen.PrimaryScreen.Bounds.Height - 100;
                Assert.False(box.dropDownVisible);
                Ui.Key(box, Keys.Down);
                Assert.True(Grid.PointToScreen(Point.Empty).Y < box.PointToScreen(Point.Empty).Y);
            }
        }
    }
}
