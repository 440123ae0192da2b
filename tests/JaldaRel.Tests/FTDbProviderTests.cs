/*
 * xUnit tests of FTDbProvider's SQLite store. The constructor points the static provider at a
 * fresh database in a new temp subfolder, so each test starts empty, and the "FTDbProvider"
 * collection holds these tests in one collection. Scalar opens its own connection from
 * GetSQLConnection to read the tables directly. The tests cover directional folder and store
 * pairs, rows keyed by GUID or by text ID, hashes, error counts, passwords, store paths, sync-run
 * times, and the logging of failed calls.
 */
using System;
using System.Data.SQLite;
using System.IO;
using JaldaRel.Database;
using Xunit;

namespace JaldaRel.Tests
{
    [Collection("FTDbProvider")]
    public class FTDbProviderTests
    {
        /// <summary>
        /// The nested "data" folder does not exist yet, so InitDB must create it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "data");
        private readonly Guid left = Guid.NewGuid();
        private readonly Guid right = Guid.NewGuid();

        public FTDbProviderTests()
        {
            FTDbProvider.InitDB(Path.Combine(folder, "sync.db"));
        }

        private static object Scalar(string sql, params object[] values)
        {
            using (var connection = FTDbProvider.GetSQLConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        private static long Count(string table)
        {
            // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
            return (long)Scalar("SELECT COUNT(*) FROM " + table);
        }

        [Fact]
        public void InitDB_CreatesTheFolderAndTables_AndRunsAgainOnTheSameFile()
        {
            Assert.True(File.Exists(Path.Combine(folder, "sync.db")));
            FTDbProvider.AddFoldersMetadata("L1", "R1", left, right, -1, false);

            // A second InitDB on the same file must keep the stored pair and create no duplicate
            // tables.
            FTDbProvider.InitDB(Path.Combine(folder, "sync.db"));

            Assert.Equal(7L, Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'tbl%'"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM pragma_table_info('tblStoreIDToPath') WHERE name = 'Guid'"));
            Assert.Equal("R1", FTDbProvider.GetRightFolderEntryID("L1", left, right));
        }

        [Fact]
        public void FolderPairs_AreAddedLookedUpAndRemoved()
        {
            // The first call with -1 creates the sync row, and the second reuses its ID. The
            // reversed call with true stores R3 as the right folder. The two repeated calls add
            // nothing, which leaves 3 folder rows and 1 sync row.
            FTDbProvider.AddFoldersMetadata("L1", "R1", left, right, -1, false);
            long syncID = FTDbProvider.GetSyncID(left, right);
            FTDbProvider.AddFoldersMetadata("L2", "R2", left, right, syncID, false);
            FTDbProvider.AddFoldersMetadata("R3", "L3", left, right, -1, true);
            FTDbProvider.AddFoldersMetadata("L1", "R1", left, right, -1, false);
            FTDbProvider.AddFoldersMetadata("R3", "L3", left, right, -1, true);

            Assert.Equal(3L, Count("tblFolders"));
            Assert.Equal(1L, Count("tblSync"));
            Assert.Equal("R2", FTDbProvider.GetRightFolderEntryID("L2", left, right));
            Assert.Equal("L3", FTDbProvider.GetLeftFolderEntryID("R3", left, right));
            // Pairs are directional. With the store order swapped, the same left folder is not
            // found.
            Assert.Null(FTDbProvider.GetRightFolderEntryID("L1", right, left));

            FTDbProvider.RemoveFolderMetadata("L1", left, right, -1, false);
            // With the flag true, the given entry ID is matched as the right folder, so this
            // removes the L2–R2 pair.
            FTDbProvider.RemoveFolderMetadata("R2", left, right, syncID, true);

            Assert.Null(FTDbProvider.GetRightFolderEntryID("L1", left, right));
            Assert.Null(FTDbProvider.GetLeftFolderEntryID("R2", left, right));
            Assert.Equal("R3", FTDbProvider.GetRightFolderEntryID("L3", left, right));
        }

        [Fact]
        public void StorePairsByGuid_AreFoundListedAndRemovedWithTheirFolders()
        {
            var other = Guid.NewGuid();
            var third = Guid.NewGuid();
            FTDbProvider.AddFoldersMetadata("L1", "R1", left, right, -1, false);
            FTDbProvider.AddFoldersMetadata("O1", "O2", other, third, -1, false);
            int syncID = FTDbProvider.GetSyncID(left, right);

            Assert.True(syncID >= 0);
            // One GUID alone is looked up as the first store by default. Passing false looks it up
            // as the second store, and true is the first-store lookup for the other pair.
            Assert.Equal(syncID, FTDbProvider.GetSyncID(left));
            Assert.Equal(syncID, FTDbProvider.GetSyncID(right, false));
            Assert.Equal(-1, FTDbProvider.GetSyncID(right, left));
            Assert.NotEqual(syncID, FTDbProvider.GetSyncID(other, true));
            Assert.Equal(right, FTDbProvider.GetStorePairGUID(left));
            Assert.Equal(other, FTDbProvider.GetStorePairGUID(third, false));
            // right is never the first store of a pair, so it has no partner in this direction and
            // Guid.Empty comes back.
            Assert.Equal(Guid.Empty, FTDbProvider.GetStorePairGUID(right));
            Assert.Equal(2, FTDbProvider.GetStoreIDList().Count);
            // GetStoreIDList maps each pair's first store GUID to its second.
            Assert.Equal(third, FTDbProvider.GetStoreIDList()[other]);

            FTDbProvider.RemoveStoresMetadata(left, right);
            // A single GUID removes the pair in which it is the first store. Both removals delete
            // those pairs' folder rows as well.
            FTDbProvider.RemoveStoresMetadata(other);

            Assert.Equal(-1, FTDbProvider.GetSyncID(left, right));
            Assert.Equal(-1, FTDbProvider.GetSyncID(third, false));
            Assert.Equal(0L, Count("tblFolders"));
            Assert.Empty(FTDbProvider.GetStoreIDList());
        }

        [Fact]
        public void StorePairsByTextID_AreFoundAndStamped()
        {
            // The row is inserted by hand with text store IDs, since the provider calls used in
            // the test only update existing sync rows.
            Scalar("INSERT INTO tblSync (PstID1, PstID2, ErrorCount) VALUES (@p0, @p1, 0)", "store-a", "store-b");
            var time = new DateTime(2024, 5, 6, 7, 8, 9);

            // The time is stored as a Windows file time, together with sync type 2.
            FTDbProvider.UpdateLastSyncTime(2, "store-a", "store-b", time);
            FTDbProvider.UpdatePstErrorCount("store-a", 4);

            Assert.True(FTDbProvider.GetSyncID("store-a", "store-b") >= 0);
            Assert.Equal(-1, FTDbProvider.GetSyncID("store-b", "store-a"));
            Assert.Equal("store-b", FTDbProvider.GetStorePairID("store-a"));
            Assert.Equal("store-a", FTDbProvider.GetStorePairID("store-b", false));
            // An empty ID gives back an empty string.
            Assert.Equal("", FTDbProvider.GetStorePairID(""));
            Assert.Equal(time.ToFileTime(), Scalar("SELECT LastSyncTime FROM tblSync WHERE PstID1 = @p0", "store-a"));
            Assert.Equal(2L, Scalar("SELECT SyncType FROM tblSync WHERE PstID1 = @p0", "store-a"));
            Assert.Equal(4L, Scalar("SELECT ErrorCount FROM tblSync WHERE PstID1 = @p0", "store-a"));
        }

        [Fact]
        public void HashesErrorCountsAndPasswords_AreStoredAndReadBack()
        {
            FTDbProvider.AddFoldersMetadata("L1", "R1", left, right, -1, false);
            int folderID = (int)(long)Scalar("SELECT ID FROM tblFolders WHERE EntryID1 = @p0", "L1");
            string hashLeft, hashRight;

            FTDbProvider.UpdateFolderHash(folderID, "h1", "h2");
            FTDbProvider.GetFoldersHash(folderID, out hashLeft, out hashRight);
            Assert.Equal("h1", hashLeft);
            Assert.Equal("h2", hashRight);

            // A store with no count stored reads as -1. Setting a count for left leaves right at
            // -1.
            Assert.Equal(-1, FTDbProvider.GetPstErrorCount(left));
            FTDbProvider.UpdatePstErrorCount(left, 5);
            Assert.Equal(5, FTDbProvider.GetPstErrorCount(left));
            Assert.Equal(-1, FTDbProvider.GetPstErrorCount(right));

            FTDbProvider.SetPassword(@"C:\a.pst", "one");
            // Passwords are keyed by path. Setting one again overwrites the old value, and
            // repeating the same value adds no row.
            FTDbProvider.SetPassword(@"C:\a.pst", "two");
            FTDbProvider.SetPassword(@"C:\a.pst", "two");
            Assert.Equal("two", FTDbProvider.GetPassword(@"C:\a.pst"));
            Assert.Equal(1L, Count("tblStores"));
            Assert.Equal("", FTDbProvider.GetPassword(@"C:\b.pst"));

            FTDbProvider.SetStoreHash(@"C:\data\", "hash1");
            // Paths with and without a trailing backslash map to the same row, so the second call
            // replaces the first hash.
            FTDbProvider.SetStoreHash(@"C:\data", "hash2");
            Assert.Equal("hash2", FTDbProvider.GetStoreHash(@"C:\data\"));
            Assert.Equal(1L, Count("tblStoreHashes"));
        }

        [Fact]
        public void StorePathsAndSyncRuns_AreStoredAndReadBack()
        {
            Assert.True(FTDbProvider.SetStorePath("store-a", @"C:\a.pst"));
            Assert.True(FTDbProvider.SetStorePath("store-a", @"C:\b.pst"));
            Assert.True(FTDbProvider.SetStorePath(left, @"C:\l.pst"));
            Assert.True(FTDbProvider.SetStorePath(left, @"C:\m.pst"));
            // An empty store ID is refused and false is returned.
            Assert.False(FTDbProvider.SetStorePath("", @"C:\a.pst"));

            Assert.Equal(@"C:\b.pst", Scalar("SELECT PstPath FROM tblStoreIDToPath WHERE PstID = @p0", "store-a"));
            Assert.Equal(@"C:\m.pst", FTDbProvider.GetStorePath(left));
            Assert.Equal(left, FTDbProvider.GetStoreGUID(@"C:\m.pst"));
            // Once a store's path is updated, its old path no longer leads back to it.
            Assert.Equal(Guid.Empty, FTDbProvider.GetStoreGUID(@"C:\l.pst"));
            Assert.Equal(2L, Count("tblStoreIDToPath"));

            var start = new DateTime(2024, 1, 2, 3, 4, 5);
            // A null or -1 ID inserts a new run and returns its ID. A real ID updates that run,
            // and MinValue marks a run that has no finish yet.
            long scheduled = FTDbProvider.SetSyncInformation(null, true, start, DateTime.MinValue);
            FTDbProvider.SetSyncInformation(scheduled, true, start, start.AddMinutes(5));
            long manual = FTDbProvider.SetSyncInformation(-1, false, start.AddHours(1), DateTime.MinValue);
            // This update passes a different start, but the reads below show the stored start of
            // the manual run is still the hour-later value.
            FTDbProvider.SetSyncInformation(manual, false, start, start.AddHours(2));
            DateTime syncStart, syncFinish;

            Assert.Equal(start.AddMinutes(5), FTDbProvider.GetSyncInformation(true, out syncStart, out syncFinish));
            Assert.Equal(start, syncStart);
            Assert.Equal(start.AddHours(2), FTDbProvider.GetSyncInformation(false, out syncStart, out syncFinish));
            Assert.Equal(start.AddHours(1), syncStart);
        }

        [Fact]
        public void AFailingCall_LogsItsErrorAndReturnsItsEmptyValue()
        {
            string file = Path.Combine(folder, "not-a-db.txt");
            File.WriteAllText(file, new string('x', 4096));
            // InitDB is pointed at a file that is not a database, so every later call fails and
            // must fall back to its empty result.
            FTDbProvider.InitDB(file);
            string log = Path.Combine(Path.GetTempPath(), "JaldaRel.log");
            // The log's current length is recorded so that only the lines written by this test are
            // read.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;

            Assert.Equal("", FTDbProvider.GetPassword(@"C:\a.pst"));
            Assert.Null(FTDbProvider.GetRightFolderEntryID("L1", left, right));
            Assert.False(FTDbProvider.SetStorePath("store-a", @"C:\a.pst"));

            string written;
            // FileShare.ReadWrite allows opening the log while the logger may still append to it.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(before, SeekOrigin.Begin);
                written = new StreamReader(stream).ReadToEnd();
            }
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d ERROR \S", written);
            // A split on '\n' yields more than 3 parts only if at least three lines were logged.
            Assert.True(written.Split('\n').Length > 3);
        }
    }
}
