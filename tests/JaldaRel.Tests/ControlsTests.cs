/*
 * xUnit tests of the custom WinForms controls and of the rounded-rectangle drawing extensions, run
 * in the "WinForms" collection. Drawing is checked by painting into bitmaps and sampling single
 * pixels with a color tolerance. Sorting is driven through ListViewSorter, ImageSlide rotation is
 * observed by pumping the message loop by hand, and FTTreeView receives a raw window message
 * through reflection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JaldaRel.CustomGraphics;
using JaldaRel.CustomUI;
using Xunit;

namespace JaldaRel.Tests
{
    [Collection("WinForms")]
    public class ControlsTests
    {
        /// <summary>
        /// The canvas is cleared to white first, so any pixel the drawing leaves untouched reads as
        /// white.
        /// </summary>
        private static Bitmap Paint(int width, int height, Action<Graphics> draw)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                draw(graphics);
            }
            return bitmap;
        }

        /// <summary>
        /// Each RGB channel may differ by up to 15, which absorbs antialiasing and gradient
        /// rounding. Alpha is not compared.
        /// </summary>
        private static bool IsColor(Color expected, Color actual)
        {
            return Math.Abs(expected.R - actual.R) < 16 && Math.Abs(expected.G - actual.G) < 16 && Math.Abs(expected.B - actual.B) < 16;
        }

        [Fact]
        public void ListViewSorter_SortsByTheChosenColumnBothWays()
        {
            using (var form = new Form())
            {
                var list = new ListViewEx { View = View.Details, Dock = DockStyle.Fill };
                list.Columns.Add("Name");
                list.Columns.Add("Box");
                form.Controls.Add(list);
                // Showing the form creates the window handles, which the native sort and the item
                // bounds depend on.
                form.Show();
                foreach (var pair in new[] { "pear:b", "apple:d", "zoo:a", "mango:c" })
                {
                    var item = new ListViewItemEx(new[] { pair.Split(':')[0] });
                    // The second column holds only a check box whose Text is the sort key. Sorting
                    // that column therefore has to compare the embedded controls' text.
                    item.AddSubItem(new CheckBox { Text = pair.Split(':')[1] });
                    list.Items.Add(item);
                }
                var sorter = new ListViewSorter { ByColumn = 0 };
                list.ListViewItemSorter = sorter;
                Func<string> order = () => string.Join(",", ((ListView)list).Items.Cast<ListViewItem>().Select(i => i.Text));

                list.Sorting = SortOrder.Ascending;
                list.Sort();
                Assert.Equal("apple,mango,pear,zoo", order());
                list.Sorting = SortOrder.Descending;
                list.Sort();
                Assert.Equal("zoo,pear,mango,apple", order());

                sorter.ByColumn = 1;
                list.Sorting = SortOrder.Ascending;
                list.Sort();
                // Keys b, d, a and c ascending give zoo, pear, mango, apple. That happens to match
                // the descending name order, yet here it comes from the box texts.
                Assert.Equal("zoo,pear,mango,apple", order());
                // LastSort records the column the sorter compared on last.
                Assert.Equal(1, sorter.LastSort);
            }
        }

        [Fact]
        public void RoundedRectangles_LeaveCornersUnpainted_SquareAndCapsuleShapes()
        {
            // Four shapes are drawn: radius 10, radius 0 (a plain rectangle), radius 50 (more than
            // half the 40-pixel height, so a capsule), and a 99 by 39 outline that keeps its right
            // and bottom edges inside the 100 by 40 bitmap.
            var round = Paint(100, 40, g => g.FillRoundedRectangle(Brushes.Black, 0, 0, 100, 40, 10));
            var square = Paint(100, 40, g => g.FillRoundedRectangle(Brushes.Black, 0f, 0f, 100f, 40f, 0f));
            var capsule = Paint(100, 40, g => g.FillRoundedRectangle(Brushes.Black, 0, 0, 100, 40, 50));
            var outline = Paint(100, 40, g => g.DrawRoundedRectangle(Pens.Black, 0, 0, 99, 39, 10));

            Assert.True(IsColor(Color.White, round.GetPixel(0, 0)));
            Assert.True(IsColor(Color.Black, round.GetPixel(50, 20)));
            // A pixel this close to the corner, yet inside the arc, has to stay filled. The
            // rounding only clears the tip of the corner.
            Assert.True(IsColor(Color.Black, round.GetPixel(5, 3)));
            Assert.True(IsColor(Color.Black, square.GetPixel(0, 0)));
            // The capsule's left end is a half circle. Near the top it stays white, while at
            // mid-height it reaches the edge.
            Assert.True(IsColor(Color.White, capsule.GetPixel(1, 5)));
            Assert.True(IsColor(Color.Black, capsule.GetPixel(1, 20)));
            Assert.True(IsColor(Color.Black, outline.GetPixel(50, 0)));
            Assert.True(IsColor(Color.White, outline.GetPixel(50, 20)));
            // A null Graphics gives back null instead of throwing.
            Assert.Null(GraphicsExtension.DrawRoundedRectangle(null, Pens.Black, 0, 0, 10, 10, 2));
        }

        [Fact]
        public void RoundGradientPanel_PaintsBorderAndFill_OrTheGradient()
        {
            using (var panel = new FTRoundGradientPanel { Size = new Size(100, 60), BackColor = Color.White, BorderColor = Color.Red, FillColor = Color.Blue, BorderWidth = 4, EnableRoundCorners = true })
            using (var bitmap = new Bitmap(100, 60))
            {
                // DrawToBitmap runs the panel's own painting, so the panel needs no form.
                panel.DrawToBitmap(bitmap, new Rectangle(0, 0, 100, 60));
                Assert.True(IsColor(Color.White, bitmap.GetPixel(0, 0)));
                // x = 2 lies inside the 4-pixel border, and the center lies in the fill.
                Assert.True(IsColor(Color.Red, bitmap.GetPixel(2, 30)));
                Assert.True(IsColor(Color.Blue, bitmap.GetPixel(50, 30)));

                panel.ColorA = Color.Black;
                panel.ColorB = Color.Yellow;
                panel.EnableGradient = true;
                panel.DrawToBitmap(bitmap, new Rectangle(0, 0, 100, 60));
                // Turning the gradient on switches the round corners off. That is why the corner
                // pixel at (0,0) is painted in the gradient checks that follow.
                Assert.False(panel.EnableRoundCorners);
                Assert.True(IsColor(Color.Black, bitmap.GetPixel(0, 0)));
                Assert.True(IsColor(Color.Yellow, bitmap.GetPixel(99, 59)));
                // The diagonal runs from black at the top left to yellow at the bottom right.
                // Halfway between (0,0,0) and (255,255,0) is about (128,128,0).
                Assert.True(IsColor(Color.FromArgb(128, 128, 0), bitmap.GetPixel(50, 30)));
            }
        }

        [Fact]
        public void ImageSlide_RotatesEachSlidesAdvertsOnTheUIThreadUntilStopped()
        {
            var first = new Bitmap(4, 4);
            var second = new Bitmap(4, 4);
            var fallback = new Bitmap(4, 4);
            Action<int> pump = tenths =>
            {
                for (int i = 0; i < tenths; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            };
            using (var fresh = new ImageSlide())
            using (var form = new Form())
            {
                Assert.Equal(10, fresh.TransitionInterval);
                var slide = new ImageSlide { DefaultImage = fallback, TransitionInterval = 1 };
                var other = new ImageSlide();
                form.Controls.Add(slide);
                form.Controls.Add(other);
                form.Show();
                slide.StartAnimation();
                // With an empty ImageList, StartAnimation shows DefaultImage.
                Assert.Same(fallback, slide.Image);
                slide.StopAnimation();

                slide.ImageList.Add(new FTAdStruct { Image = first, Title = "one", URL = "http://localhost/1" });
                slide.ImageList.Add(new FTAdStruct { Image = second, Title = "two", URL = "http://localhost/2" });
                other.ImageList.Add(new FTAdStruct { Image = new Bitmap(4, 4), Title = "other", URL = "http://localhost/3" });
                slide.StartAnimation();
                Assert.Same(first, slide.Image);
                // Sleeping without pumping messages leaves the image unchanged, because the slide
                // changes only when the UI thread handles its messages.
                Thread.Sleep(1500);
                Assert.Same(first, slide.Image);
                // The other slide is stopped and restarted over and over, to show that its timer
                // does not disturb this slide's rotation. The loop pumps for at most 50 rounds of
                // 100 ms and ends as soon as the image changes.
                for (int i = 0; i < 50 && slide.Image == first; i++)
                {
                    other.StopAnimation();
                    other.StartAnimation();
                    pump(1);
                }
                Assert.Same(second, slide.Image);

                slide.StopAnimation();
                // After StopAnimation, 1.5 seconds of pumping must leave the current image in
                // place.
                pump(15);
                Assert.Same(second, slide.Image);
            }
        }

        [Fact]
        public void FTTreeView_SwallowsDoubleClicks_AndBeforeCheckWhileIgnoringEvents()
        {
            using (var form = new Form())
            {
                var tree = new FTTreeView { CheckBoxes = true, Dock = DockStyle.Fill };
                var node = tree.Nodes.Add("node");
                form.Controls.Add(tree);
                form.Show();
                int clicks = 0, checks = 0;
                tree.DoubleClick += (s, e) => clicks++;
                tree.MouseDoubleClick += (s, e) => clicks++;
                tree.MouseDown += (s, e) => clicks++;
                tree.NodeMouseDoubleClick += (s, e) => clicks++;
                tree.BeforeCheck += (s, e) => checks++;

                // The lParam packs the click point with y in the high word and x in the low word.
                // The point lies two pixels into the node's left edge, so the message lands on the
                // node.
                var message = Message.Create(tree.Handle, 0x203, IntPtr.Zero, (IntPtr)(node.Bounds.Top << 16 | node.Bounds.Left + 2));
                // WndProc is protected, so reflection is used to hand the message straight to the
                // tree.
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { message });
                // While IgnoreEvents is set, a check change raises no BeforeCheck. Only the later
                // uncheck counts.
                tree.IgnoreEvents = true;
                node.Checked = true;
                Assert.Equal(0, checks);
                tree.IgnoreEvents = false;
                node.Checked = false;

                Assert.Equal(0, clicks);
                Assert.Equal(1, checks);
                Assert.False(node.Checked);
            }
        }
    }
}
