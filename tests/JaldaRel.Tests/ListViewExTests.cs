/*
 * Tests of ListViewEx's item collection: controls embedded in cells, hiding and showing rows,
 * replacing, removing and clearing rows, and the EcItemChecked event. Each test gets a new shown
 * form with columns A, B and C at widths 80, 90 and 100, so rows have real bounds. Dispose closes
 * the form. Rows reads what the underlying ListView actually displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JaldaRel.CustomUI;
using Xunit;

namespace JaldaRel.Tests
{
    [Collection("WinForms")]
    public class ListViewExTests : IDisposable
    {
        private readonly Form form = new Form { Width = 400, Height = 300 };
        private readonly ListViewEx list = new ListViewEx { View = View.Details, Dock = DockStyle.Fill };

        public ListViewExTests()
        {
            list.Columns.Add("A", 80);
            list.Columns.Add("B", 90);
            list.Columns.Add("C", 100);
            form.Controls.Add(list);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private string[] Rows()
        {
            // Casting to ListView reads the native rows, so hidden rows are left out.
            return ((ListView)list).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        private ListViewItemEx AddText(string text)
        {
            // Name is set to the text so RemoveByKey can find the row.
            return list.Items.Add(new ListViewItemEx(new[] { text, text + "1" }) { Name = text });
        }

        [Fact]
        public void Add_PlacesTextRowsAndEmbeddedControlsInTheirCells()
        {
            AddText("a");
            var box = new CheckBox();
            var combo = new ComboBox();
            // A row built only from controls has an empty text cell, which is the "" seen in the
            // expected rows.
            var controls = list.Items.Add(new ListViewItemEx(new TextBox { Text = "b" }, box));
            var mixed = list.Items.Insert(1, new ListViewItemEx("c"));
            mixed.AddSubItem(combo);
            // The row is removed and then put back at index 1. The checks below show its combo box
            // is still in its cell after this removal.
            list.Items.Remove(mixed, true, true);
            list.Items.Insert(1, mixed);
            // Widening column A to 120 must move the embedded controls. They end up 120 pixels
            // from the row's left edge and 90 pixels wide, the width of column B.
            list.Columns[0].Width = 120;

            Assert.Equal(new[] { "a", "c", "" }, Rows());
            Assert.Same(controls, list.Items[2]);
            foreach (var pair in new[] { Tuple.Create((Control)box, (ListViewItem)controls), Tuple.Create((Control)combo, (ListViewItem)mixed) })
            {
                Assert.Same(list, pair.Item1.Parent);
                Assert.Equal(pair.Item2.Bounds.Left + 120, pair.Item1.Left);
                Assert.Equal(pair.Item2.Bounds.Top, pair.Item1.Top);
                Assert.Equal(90, pair.Item1.Width);
            }
        }

        [Fact]
        public void HideByPredicate_ThenShowAll_RestoresOrder()
        {
            foreach (var text in new[] { "a", "b", "c", "d" })
            {
                AddText(text);
            }

            list.Items.Hide(item => item.Text != "c");
            Assert.Equal(new[] { "c" }, Rows());
            list.Items.ShowAll();

            Assert.Equal(new[] { "a", "b", "c", "d" }, Rows());
            Assert.Equal(4, list.Items.Count);

            list.Items[0].Hide();
            // Hiding the same row twice must not make ShowAll bring it back twice.
            list.Items[0].Hide();
            list.Items.ShowAll();
            Assert.Equal(new[] { "a", "b", "c", "d" }, Rows());
        }

        [Fact]
        public void IndexerSet_ReplacesTheRowAndItsControls()
        {
            AddText("a");
            var old = new CheckBox();
            var box = new CheckBox();
            list.Items.Add(new ListViewItemEx(old));

            // Replacing a row takes the old row's control out of the list's Controls.
            list.Items[1] = new ListViewItemEx(box);
            list.Items[0] = new ListViewItemEx("x");

            Assert.Equal(new[] { "x", "" }, Rows());
            Assert.DoesNotContain(old, list.Controls.Cast<Control>());
            Assert.Same(list, box.Parent);
        }

        [Fact]
        public void Remove_DisposesControls_HideDoesNot()
        {
            var hiddenBox = new CheckBox();
            var removedBox = new CheckBox();
            var hidden = list.Items.Add(new ListViewItemEx(hiddenBox));
            var removed = list.Items.Add(new ListViewItemEx(removedBox));

            hidden.Hide();
            // Hide keeps the control alive for a later show, while Remove disposes it.
            removed.Remove();

            Assert.False(hiddenBox.IsDisposed);
            Assert.True(removedBox.IsDisposed);
            Assert.DoesNotContain(removedBox, list.Controls.Cast<Control>());
            Assert.Empty(Rows());
        }

        [Fact]
        public void RemoveByKeyAndRemoveAt_RejectUnknownKeysAndIndexes()
        {
            AddText("a");
            AddText("b");

            Assert.Throws<KeyNotFoundException>(() => list.Items.RemoveByKey("z"));
            // An index past the end throws IndexOutOfRangeException, not
            // ArgumentOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => list.Items.RemoveAt(2));
            list.Items.RemoveByKey("b");
            list.Items.RemoveAt(0);
            Assert.Empty(Rows());
        }

        [Fact]
        public void Clear_LeavesNoRowInTheView()
        {
            AddText("a");
            AddText("b").Hide();
            list.Items.Add(new ListViewItemEx(new CheckBox()));

            // Clear drops hidden rows too, so the ShowAll after it has nothing to restore.
            list.Items.Clear();
            list.Items.ShowAll();

            Assert.Empty(Rows());
            Assert.Empty(list.Controls);
            Assert.Equal(0, list.Items.Count);
        }

        [Fact]
        public void ClickingAnEmbeddedCheckBox_RaisesEcItemCheckedWithItsItem()
        {
            AddText("a");
            var box = new CheckBox();
            var item = list.Items.Add(new ListViewItemEx(new Label(), box));
            EcClickedEventArgs raised = null;
            list.EcItemChecked += (sender, e) => raised = e;

            // Calling the protected OnClick through reflection acts as a click. It toggles the box
            // and raises EcItemChecked with the row that holds the box.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });

            Assert.Same(item, raised.item);
            Assert.Same(list, raised.sender);
            Assert.True(box.Checked);
        }
    }
}
