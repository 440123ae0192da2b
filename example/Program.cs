/*
 * Builds a demo window over a SQLite sync database that sits in the folder named by the first
 * argument, or else in a JaldaRel folder under the temp path. It records two folder pairs between
 * two newly generated store GUIDs and reads them back into a sortable ListViewEx, with a checked
 * box in each row. It also lists five filters with their hashes in an FTTreeView, shows the left
 * store's folder count and speed in a rounded panel, and cycles two solid-color images in an
 * ImageSlide. InitDB has to run before any metadata call, and the SyncStart and SyncFinish stamps
 * give the speed figure its period.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using JaldaRel.CustomUI;
using JaldaRel.Database;
using JaldaRel.OutlookFilters;
using JaldaRel.Stats;

namespace JaldaRel.Example
{
    /// <summary>
    /// Joins the parts in one window: a sync database with two folder pairs, its rows in a ListViewEx,
    /// the filter hashes in an FTTreeView, the store's statistics in an FTRoundGradientPanel and an ImageSlide.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "JaldaRel");
            FTDbProvider.InitDB(Path.Combine(folder, "JaldaRel.db"));

            // The GUIDs are fresh on every run, so each run stores a new store pair instead of
            // finding the rows of an earlier run.
            Guid leftStore = Guid.NewGuid();
            Guid rightStore = Guid.NewGuid();
            string[] leftFolders = { "Inbox-L", "Sent-L" };
            FTStatistics.SyncStart = DateTime.Now;
            // A sync ID of -1 makes the provider find or create the sync row for this store pair.
            // The false flag keeps the first entry ID as the left folder, the one in the first
            // store.
            FTDbProvider.AddFoldersMetadata(leftFolders[0], "Inbox-R", leftStore, rightStore, -1, false);
            FTDbProvider.AddFoldersMetadata(leftFolders[1], "Sent-R", leftStore, rightStore, -1, false);
            // The finish is pinned about 30 seconds after the start, whatever the inserts really
            // took. Two folders over about half a minute give about 4 folders per minute in the
            // panel.
            FTStatistics.SyncFinish = DateTime.Now.AddSeconds(30);

            var list = new ListViewEx { View = View.Details, Dock = DockStyle.Top, Height = 120, Sorting = SortOrder.Ascending };
            list.Columns.Add("Left folder", 150);
            list.Columns.Add("Right folder", 150);
            list.Columns.Add("Sync", 60);
            foreach (string leftFolder in leftFolders)
            {
                // A pair that is missing, or a failed query, comes back as null. The row is then
                // skipped, and that folder is not counted in the statistics either.
                string rightFolder = FTDbProvider.GetRightFolderEntryID(leftFolder, leftStore, rightStore);
                if (rightFolder == null)
                {
                    continue;
                }
                // This StatItem is the same one read for the panel below, so the panel's count
                // equals the number of rows that made it into the list.
                FTStatistics.Store(leftStore).TotalFoldersCount++;
                var item = new ListViewItemEx(new[] { leftFolder, rightFolder });
                // The check box becomes the third cell, under the "Sync" column.
                item.AddSubItem(new CheckBox { Checked = true });
                list.Items.Add(item);
            }
            var sorter = new ListViewSorter();
            list.ListViewItemSorter = sorter;
            // Each header click sorts by that column and flips the direction. Clicking one column
            // twice therefore reverses the order, and the first click on a new column also flips
            // whatever direction was last used.
            list.ColumnClick += (sender, e) =>
            {
                sorter.ByColumn = e.Column;
                list.Sorting = list.Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                list.Sort();
            };

            var categories = new StringCollection { "Private", "Holiday" };
            var filters = new FTFilter[]
            {
                new FTContactsFilter(true, true, categories),
                new FTMailsFilter(true, true, 6, true, categories),
                new FTAppointmentsFilter(true, true, 6, true, categories),
                new FTJournalFilter(true, true, 6, true, categories),
                new FTTasksFilter(true, true, true, categories)
            };
            var tree = new FTTreeView { Dock = DockStyle.Left, Width = 320 };
            foreach (FTFilter filter in filters)
            {
                // Substring(2) drops the first two characters of the type name, so FTMailsFilter
                // is shown as "MailsFilter".
                tree.Nodes.Add(filter.GetType().Name.Substring(2) + ": " + filter.GetFilterHash());
            }

            StatItem stat = FTStatistics.Store(leftStore);
            var panel = new FTRoundGradientPanel { Dock = DockStyle.Fill, EnableRoundCorners = true, FillColor = Color.Honeydew, BorderWidth = 2 };
            panel.Controls.Add(new Label
            {
                Text = string.Format("Folders: {0}\nFolders per minute: {1}", stat.TotalFoldersCount, FTStatistics.GetFolderSyncSpeed(stat)),
                Location = new Point(16, 16),
                AutoSize = true,
                BackColor = Color.Transparent
            });

            var slide = new ImageSlide { Dock = DockStyle.Bottom, Height = 60, SizeMode = PictureBoxSizeMode.StretchImage, TransitionInterval = 3 };
            foreach (Color color in new[] { Color.SteelBlue, Color.Goldenrod })
            {
                var image = new Bitmap(400, 60);
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(color);
                }
                slide.ImageList.Add(new FTAdStruct { Image = image, Title = color.Name, URL = "http://localhost/" + color.Name });
            }
            slide.StartAnimation();

            var form = new Form { Text = "JaldaRel example", Width = 720, Height = 420 };
            // WinForms docks controls in reverse collection order. Putting the Fill panel first
            // makes it take only the space left after the slide, list and tree have claimed their
            // edges.
            form.Controls.AddRange(new Control[] { panel, tree, list, slide });
            Application.Run(form);
        }
    }
}
