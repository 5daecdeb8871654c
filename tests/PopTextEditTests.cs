/*
 * Checks RepositoryItemPopTextEdit and the PopTextEdit it creates: registration and copied
 * settings, the drop-down grid built from DropDownView and DataSource, Clone, picking into a
 * parent grid row, and StopChange. Each test starts from an item laid out by the designer view,
 * which has two columns with code hidden, over a DataView of the six fruits, sized 220 by 140. The
 * drop-down grid is the first control of the item's PopContainer, which Dispose releases after
 * each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using com.PELLATIX.PopEditCtl;
using DevExpress.Utils;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace Tests
{
    public class PopTextEditTests : IDisposable
    {
        readonly RepositoryItemPopTextEdit item = new RepositoryItemPopTextEdit();
        readonly GridView designer = new GridView();
        readonly DataView fruits = new DataView(Ui.Fruits());
        readonly TextBox other = new TextBox();

        public PopTextEditTests()
        {
            designer.Columns.Add(new GridColumn { Caption = "Code", FieldName = "code", Width = 40, Visible = false });
            designer.Columns.Add(new GridColumn { Caption = "Name", FieldName = "name", Width = 90 });
            item.DropDownView = designer;
            item.DataSource = fruits;
            item.Filter = "name like '%{0}%'";
            item.MappingName = "name";
            item.IdCol["code"] = string.Empty;
            item.DropDownWidth = 220;
            item.DropDownHeight = 140;
        }

        public void Dispose()
        {
            item.PopContainer.Dispose();
        }

        GridControl Grid
        {
            get { return (GridControl)item.PopContainer.Controls[0]; }
        }

        /// <summary>
        /// Besides the copied settings, this checks that events reach the editor. BeforPopMenu gets
        /// the editor as sender and flips ReStr, so a flag that arrives false goes back true, and
        /// the callback, which would add the text, never runs. senders holding only the editor
        /// shows both.
        /// </summary>
        [Fact]
        public void CreateEditorMakesTheRegisteredEditorWithTheItemsSettingsAndEvents()
        {
            Assert.Contains(EditorRegistrationInfo.Default.Editors, i => i.Name == "PopTextEdit" && i.EditorType == typeof(PopTextEdit));
            item.MustChoice = true;
            item.CancelMust = "*";
            item.MaxRow = 9;
            item.MinRow = 3;
            PopTextEdit edit = (PopTextEdit)item.CreateEditor();
            Assert.Equal("PopTextEdit", edit.EditorTypeName);
            Assert.Same(item, edit.Properties);
            Assert.Same(item.IdCol, edit.IdCol);
            Assert.Equal(new object[] { "name like '%{0}%'", true, "name", "*", 220, 140, 9, 3 },
                new object[] { edit.Filter, edit.MustChoice, edit.MappingName, edit.CancelMust, edit.DropDownWidth, edit.DropDownHeight, edit.MaxRow, edit.MinRow });

            List<object> senders = new List<object>();
            item.BeforPopMenu += delegate (object sender, string text, ref bool ReStr)
            {
                senders.Add(sender);
                ReStr = !ReStr;
            };
            item.CallBackDataSource += delegate (object sender, string text, ref bool ReStr) { senders.Add(text); };
            using (Ui.Show(edit))
            {
                edit.Focus();
                Ui.Pump();
            }
            Assert.Equal(new object[] { edit }, senders);
        }

        [Fact]
        public void DropDownViewCopiesTheLayoutAndDataSourceBindsTheGrid()
        {
            // The getter returns a copy of the designer's layout with fonts and locked column
            // options set; the grid shows all six rows with code hidden.
            GridView view = item.DropDownView;
            Assert.NotSame(designer, view);
            Assert.Equal(new[] { "Code", "Name" }, view.Columns.ConvertAll(c => c.Caption));
            Assert.Equal(new[] { "code", "name" }, view.Columns.ConvertAll(c => c.FieldName));
            Assert.Equal(new[] { 40, 90 }, view.Columns.ConvertAll(c => c.Width));
            Assert.Equal(new[] { false, true }, view.Columns.ConvertAll(c => c.Visible));
            Assert.All(view.Columns, c =>
            {
                Assert.Equal(10.5f, c.AppearanceCell.Font.Size);
                Assert.True(c.AppearanceHeader.Options.UseFont);
                Assert.False(c.OptionsColumn.AllowEdit || c.OptionsColumn.AllowFocus || c.OptionsColumn.AllowMove);
                Assert.Equal(DefaultBoolean.False, c.OptionsColumn.AllowGroup);
            });
            Assert.Same(fruits, item.DataSource);
            Assert.Equal(6, Grid.Rows.Count);
            Assert.Equal(new[] { "code", "name" }, new[] { Grid.Columns[0].Name, Grid.Columns[1].Name });
            Assert.False(Grid.Columns[0].Visible);
            Assert.Equal(220, item.PopContainer.Width);
            Assert.Equal(140, item.PopContainer.Height);

            // Making code visible at VisibleIndex 1 puts it after name, whose index stays 0.
            // DataSource is set again because the stub grid lays out its view when its data source
            // changes.
            designer.Columns[0].Visible = true;
            designer.Columns[0].VisibleIndex = 1;
            item.DropDownView = designer;
            item.DataSource = new DataView(fruits.Table);
            Assert.Equal(new[] { "name", "code" }, new[] { Grid.Columns[0].Name, Grid.Columns[1].Name });
        }

        /// <summary>
        /// The copy shares IdCol, KeyCol and the data but has its own container and its own copy of
        /// the view; the parent view and StopChange are not carried over.
        /// </summary>
        [Fact]
        public void CloneSharesKeysAndDataButOwnsItsGridAndLeavesTheParentOut()
        {
            item.ParentGridview = new GridView();
            item.StopChange = true;
            item.KeyCol["code"] = "fruit";
            RepositoryItemPopTextEdit copy = (RepositoryItemPopTextEdit)item.Clone();
            Assert.Equal(new object[] { "name like '%{0}%'", "name", 220, 140 },
                new object[] { copy.Filter, copy.MappingName, copy.DropDownWidth, copy.DropDownHeight });
            Assert.Same(item.IdCol, copy.IdCol);
            Assert.Same(item.KeyCol, copy.KeyCol);
            Assert.Same(fruits, copy.DataSource);
            Assert.NotSame(item.PopContainer, copy.PopContainer);
            Assert.NotSame(item.DropDownView, copy.DropDownView);
            Assert.Equal(new[] { "Code", "Name" }, copy.DropDownView.Columns.ConvertAll(c => c.Caption));
            Assert.Null(copy.ParentGridview);
            Assert.False(copy.StopChange);
        }

        /// <summary>
        /// Picking banana writes C3 into IdCol and, through KeyCol, into the fruit column of the
        /// parent's focused row, and closes the pop-up. Typing x then gives bananax, which matches
        /// nothing, so leaving with MustChoice shows one message, keeps focus and opens the pop-up
        /// again.
        /// </summary>
        [Fact]
        public void TheEditorFiltersPicksIntoTheParentRowAndHoldsAMustChoice()
        {
            GridControl parent = new GridControl();
            GridView parentView = new GridView();
            parent.MainView = parentView;
            parentView.GridControl = parent;
            DataTable orders = new DataTable();
            orders.Columns.Add("fruit");
            orders.Rows.Add(string.Empty);
            parent.DataSource = orders;
            item.ParentGridview = parentView;
            item.KeyCol["code"] = "fruit";
            item.MustChoice = true;
            PopTextEdit edit = (PopTextEdit)item.CreateEditor();
            using (Ui.Show(edit, other, parent))
            {
                edit.Focus();
                Ui.Pump();
                Ui.Type(edit, "an");
                Assert.True(edit.IsPopupOpen);
                Assert.Equal("name like '%an%'", fruits.RowFilter);
                Ui.Key(Grid, Keys.Return);
                Assert.Equal("banana", edit.Text);
                Assert.Equal("C3", item.IdCol["code"]);
                Assert.Equal("C3", orders.Rows[0]["fruit"]);
                Assert.False(edit.IsPopupOpen);

                Ui.Type(edit, "x");
                int boxes = Ui.Boxes;
                other.Focus();
                Ui.Pump();
                Assert.Same(edit, edit.FindForm().ActiveControl);
                Assert.Equal(boxes + 1, Ui.Boxes);
                Assert.True(edit.IsPopupOpen);
            }
        }

        /// <summary>
        /// StopChange set after focusing leaves the filter at the empty text's name like '%%':
        /// typing neither opens the pop-up nor filters.
        /// </summary>
        [Fact]
        public void StopChangePausesTheTextHandling()
        {
            PopTextEdit edit = (PopTextEdit)item.CreateEditor();
            using (Ui.Show(edit))
            {
                edit.Focus();
                item.StopChange = true;
                Ui.Type(edit, "an");
                Assert.False(edit.IsPopupOpen);
                Assert.Equal("name like '%%'", fruits.RowFilter);
            }
        }
    }
}
