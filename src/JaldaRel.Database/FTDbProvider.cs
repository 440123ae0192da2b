/*
 * Keeps a SQLite database of synchronisation metadata: pairs of stores, matched folder entry IDs
 * within each pair, per-folder hashes, store paths and GUIDs, store passwords, file hashes and
 * sync run times. InitDB must run first: it builds the connection string held in a static field
 * and creates or upgrades the schema. The methods that touch the database then open a fresh
 * connection from that string and dispose it before returning, except UpdateFolderHash when a
 * caller hands it a connection. A pair is a tblSync row, found either by its PstID text columns or
 * by its Guid1/Guid2 columns; its ID ties tblFolders rows to it, and each folder's ID ties
 * tblItems rows to the folder. Most methods catch exceptions, log only the message and return a
 * default such as -1, null, an empty string or Guid.Empty, so a missing row and a failure give the
 * same result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using JaldaRel.Log;
using System.Security.Cryptography;
using System.Text;



namespace JaldaRel.Database
{
    public static class FTDbProvider
    {
        #region Database


        /// <summary>
        /// Set only by InitDB and null until then, so InitDB must come before any other call. It
        /// holds the data source path and BinaryGUID=False, which makes the provider keep Guid
        /// values as text.
        /// </summary>
        private static string ConnectionString;

        /// <summary>
        /// Returns a new, unopened connection on each call; callers open it and dispose it, mostly
        /// through using blocks, so no connection is shared between calls.
        /// </summary>
        public static SQLiteConnection GetSQLConnection()
        {
            return new SQLiteConnection(ConnectionString);
        }

        /// <summary>
        /// Maps a folder entry ID in the left store to its partner in the right store: tblFolders
        /// joins tblSync on SyncID, the pair is picked by both GUIDs and the folder by EntryID1.
        /// Only the first matching row is read. Returns null when nothing matches or when the query
        /// fails, and the failure is logged.
        /// </summary>
        public static string GetRightFolderEntryID(string leftFolderEntryID, Guid leftStoreGUID, Guid rightStoreGUID)
        {
            string folderEntryID2 = null;
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        // The GUIDs are formatted into the text with Guid.ToString(), hyphenated
                        // lowercase hex, which has to equal the text stored in Guid1 and Guid2 for
                        // the comparison to match; only the entry ID travels as a parameter.
                        sqliteCommand.CommandText = string.Format("SELECT EntryID2 FROM tblFolders, tblSync WHERE tblSync.ID = SyncID AND Guid1 = '{0}' AND Guid2 = '{1}' AND EntryID1 = @entryID", leftStoreGUID, rightStoreGUID);
                        sqliteCommand.Parameters.AddWithValue("@entryID", leftFolderEntryID);
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // A row that is found yields the stored text, which may be empty
                                // because EntryID2 defaults to an empty string; null comes back
                                // only when no row is found or an error is caught.
                                folderEntryID2 = reader.GetString(0);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            return folderEntryID2;
        }

        /// <summary>
        /// Mirror of GetRightFolderEntryID: the same join and GUID pair, but the right-store entry
        /// ID is matched against EntryID2 and EntryID1 is returned. Example: a row with EntryID1
        /// "L7" and EntryID2 "R7" makes this return "L7" for "R7", and makes the other method
        /// return "R7" for "L7". Null means no match or a logged failure.
        /// </summary>
        public static string GetLeftFolderEntryID(string rightFolderEntryID, Guid leftStoreGUID, Guid rightStoreGUID)
        {
            string folderEntryID1 = null;
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = string.Format("SELECT EntryID1 FROM tblFolders, tblSync WHERE tblSync.ID = SyncID AND Guid1 = '{0}' AND Guid2 = '{1}' AND EntryID2 = @entryID", leftStoreGUID, rightStoreGUID);
                        sqliteCommand.Parameters.AddWithValue("@entryID", rightFolderEntryID);
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                folderEntryID1 = reader.GetString(0);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            return folderEntryID1;
        }

        /// <summary>
        /// Records that two folders are partners within a store pair and creates the pair itself
        /// when needed. A negative syncID means the pair's ID is unknown, so it is looked up by
        /// both GUIDs, and a tblSync row is created if none exists; a non-negative syncID is used
        /// as given, without checking tblSync. Nothing is inserted when the same folder pair, in
        /// the orientation chosen by swap, is already stored. Errors are logged and not thrown.
        /// </summary>
        public static void AddFoldersMetadata(string entryID1, string entryID2, Guid leftStoreGUID, Guid rightStoreGUID, long syncID, bool swap)
        {
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    // Opened up front because the lookup, the possible tblSync insert, the
                    // duplicate check and the folder insert all run in turn on this one connection
                    // and one command object, without a transaction.
                    sqliteConnection.Open();

                    using (SQLiteCommand insertData = sqliteConnection.CreateCommand())
                    {
                        // Stays -1 unless the duplicate check finds a row; tblFolders IDs come
                        // from AUTOINCREMENT and start at 1, so -1 cannot clash with a real ID.
                        long folderID = -1;

                        if (syncID < 0)
                        {
                            insertData.CommandText = string.Format("SELECT tblSync.ID FROM tblSync WHERE Guid1 = '{0}' AND Guid2 = '{1}'", leftStoreGUID, rightStoreGUID);
                            using (var reader = insertData.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    syncID = reader.GetInt64(0);
                                }
                                else
                                {
                                    // The reader is closed before the new tblSync row is written on
                                    // the same command; the fresh ID is not taken from this insert
                                    // but read back by the second SELECT below.
                                    reader.Close();
                                    // ID NULL lets SQLite pick the next key. A new pair starts
                                    // with SyncType 0 and no LastSyncTime, while ErrorCount and
                                    // the PstID columns take their column defaults.
                                    insertData.CommandText = string.Format("REPLACE INTO tblSync (ID, Guid1, Guid2, SyncType, LastSyncTime) VALUES (NULL, '{0}', '{1}', 0, NULL)", leftStoreGUID, rightStoreGUID);
                                    insertData.ExecuteNonQuery();
                                }

                            }

                            // syncID is still negative here only when the first SELECT found no
                            // row and the insert ran, so this second read picks up the row that
                            // was just made. A failed insert has already left the method through
                            // the catch block.
                            if (syncID < 0)
                            {
                                insertData.CommandText = string.Format("SELECT tblSync.ID FROM tblSync WHERE Guid1 = '{0}' AND Guid2 = '{1}'", leftStoreGUID, rightStoreGUID);
                                using (var reader = insertData.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        syncID = reader.GetInt64(0);
                                    }

                                }
                            }

                        }
                        // Parameters are added only now, after the tblSync statements, because
                        // those statements carry no parameters; the same two parameters then serve
                        // the duplicate check and the insert, swapped in both when swap is set.
                        insertData.CommandText = string.Format("SELECT tblFolders.ID FROM tblSync, tblFolders WHERE tblSync.ID = SyncID AND SyncID = {0} AND EntryID1 = {1} AND EntryID2 = {2}", syncID, swap ? "@entryID2" : "@entryID1", swap ? "@entryID1" : "@entryID2");
                        insertData.Parameters.AddWithValue("@entryID1", entryID1);
                        insertData.Parameters.AddWithValue("@entryID2", entryID2);
                        // Example: entryID1 "A" and entryID2 "B" with swap true look for EntryID1
                        // = "B" and EntryID2 = "A" within this pair; with swap false they look for
                        // EntryID1 = "A" and EntryID2 = "B". The same pair stored the other way
                        // round does not count as a duplicate.
                        using (var reader = insertData.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                folderID = reader.GetInt64(0);
                            }
                        }

                        // A match means this folder pair is already recorded, so the method leaves
                        // without writing, and the existing row keeps its hashes and Active flag.
                        if (folderID >= 0)
                        {
                            return;
                        }

                        // With swap set, the two entry IDs are stored in reverse, so entryID2
                        // lands in the left column, as the duplicate check above compared them.
                        if (!swap)
                        {
                            // ID NULL gives a fresh key, so REPLACE here adds a row; tblFolders
                            // has no other unique column it could collide with. New rows start
                            // with Active = 1 and with empty hashes from the column defaults.
                            insertData.CommandText = string.Format("REPLACE INTO tblFolders (ID, EntryID1, EntryID2, SyncID, Active) VALUES (NULL, @entryID1, @entryID2, {0}, 1)", syncID);
                        }
                        else
                        {
                            insertData.CommandText = string.Format("REPLACE INTO tblFolders (ID, EntryID1, EntryID2, SyncID, Active) VALUES (NULL, @entryID2, @entryID1, {0}, 1)", syncID);
                        }

                        insertData.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// Deletes one folder pair and every tblItems row tied to it. entryID is taken as a
        /// left-store ID, unless swapped is set, in which case it is matched against EntryID2. A
        /// non-negative syncID restricts the search to that pair by ID; a negative one finds the
        /// pair through both GUIDs. Nothing happens when no folder matches, and errors are logged.
        /// </summary>
        public static void RemoveFolderMetadata(string entryID, Guid leftStoreGUID, Guid rightStoreGUID, long syncID, bool swapped)
        {
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    // Assigned only when a row is read; the early return on no match keeps the
                    // DELETE statements from running without it.
                    long folderID;
                    using (SQLiteCommand selectFolderID = sqliteConnection.CreateCommand())
                    {

                        // Example: swapped true with syncID 4 looks for EntryID2 = entryID inside
                        // pair 4; swapped false with syncID -1 looks for EntryID1 = entryID in the
                        // pair whose Guid1 and Guid2 match the given GUIDs.
                        if (swapped)
                        {
                            if (syncID < 0)
                            {
                                selectFolderID.CommandText = string.Format("SELECT tblFolders.ID, EntryID1 FROM tblFolders, tblSync WHERE tblSync.ID = SyncID AND Guid1 = '{0}' AND Guid2 = '{1}' AND EntryID2 = @entryID", leftStoreGUID, rightStoreGUID);
                            }
                            else
                            {
                                selectFolderID.CommandText = string.Format("SELECT tblFolders.ID, EntryID1 FROM tblFolders, tblSync WHERE tblSync.ID = SyncID AND SyncID = {0} AND EntryID2 = @entryID", syncID);
                            }
                        }
                        else
                        {
                            if (syncID < 0)
                            {
                                selectFolderID.CommandText = string.Format("SELECT tblFolders.ID, EntryID2 FROM tblFolders, tblSync WHERE tblSync.ID = SyncID AND Guid1 = '{0}' AND Guid2 = '{1}' AND EntryID1 = @entryID", leftStoreGUID, rightStoreGUID);
                            }
                            else
                            {
                                selectFolderID.CommandText = string.Format("SELECT tblFolders.ID, EntryID2 FROM tblFolders, tblSync WHERE tblSync.ID = SyncID AND SyncID = {0} AND EntryID1 = @entryID", syncID);
                            }
                        }
                        // Bound once after the text is chosen, since all four variants name the
                        // parameter @entryID.
                        selectFolderID.Parameters.AddWithValue("@entryID", entryID);

                        sqliteConnection.Open();

                        using (var reader = selectFolderID.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                folderID = reader.GetInt64(0);
                            }
                            else
                            {
                                // Returning inside the using blocks still disposes the reader, the
                                // command and the connection.
                                return;
                            }
                        }
                    }

                    // A second command on the same connection, which is still open. The two
                    // DELETEs run one after the other outside any transaction, and each commits on
                    // its own.
                    using (SQLiteCommand remove = sqliteConnection.CreateCommand())
                    {
                        remove.CommandText = string.Format("DELETE FROM tblFolders WHERE ID = {0}", folderID);
                        remove.ExecuteNonQuery();

                        // tblItems rows are linked to the folder only through FolderID, so they
                        // are removed by that key after the folder row.
                        remove.CommandText = string.Format("DELETE FROM tblItems WHERE FolderID = {0}", folderID);
                        remove.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }
        }

        /// <summary>
        /// Finds a pair by its two PstID text values, both bound as parameters and matched in that
        /// order, so swapping the arguments finds a different pair or none. Returns the first
        /// matching ID, or -1 when none exists or the query fails.
        /// </summary>
        public static int GetSyncID(string storeID1, string storeID2)
        {
            int syncID = -1;

            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT ID FROM tblSync WHERE PstID1 = @storeID1 AND PstID2 = @storeID2";
                        sqliteCommand.Parameters.AddWithValue("@storeID1", storeID1);
                        sqliteCommand.Parameters.AddWithValue("@storeID2", storeID2);
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                syncID = reader.GetInt32(0);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            return syncID;
        }

        /// <summary>
        /// Finds the first pair whose left GUID, or whose right GUID when leftGuid is false, equals
        /// guid. When several pairs share that GUID, only the first row the query returns is used;
        /// -1 means no match or a logged failure.
        /// </summary>
        public static int GetSyncID(Guid guid, bool leftGuid = true)
        {
            int syncID = -1;

            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        if (leftGuid)
                            sqliteCommand.CommandText = string.Format("SELECT ID FROM tblSync WHERE Guid1 = '{0}'", guid);
                        else
                            sqliteCommand.CommandText = string.Format("SELECT ID FROM tblSync WHERE Guid2 = '{0}'", guid);
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                syncID = reader.GetInt32(0);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            return syncID;
        }

        /// <summary>
        /// Looks up the pair by both GUIDs in left-right order, as RemoveStoresMetadata does.
        /// Returns -1 when no pair matches or on failure, which callers test with syncID &gt;= 0.
        /// </summary>
        public static int GetSyncID(Guid leftStoreGUID, Guid rightStoreGUID)
        {
            int syncID = -1;

            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = string.Format("SELECT ID FROM tblSync WHERE Guid1 = '{0}' AND Guid2 = '{1}'", leftStoreGUID, rightStoreGUID);
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                syncID = reader.GetInt32(0);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            return syncID;
        }

        /// <summary>
        /// Returns the partner PstID of a store. With getRightID, the given ID is looked up in
        /// PstID1 and PstID2 is returned; otherwise it is the reverse. Empty input returns an empty
        /// string without a query. The read runs inside a transaction: an error inside it is rolled
        /// back and swallowed without logging, leaving the empty string, while errors in opening
        /// the connection or starting the transaction are logged.
        /// </summary>
        public static string GetStorePairID(string StoreID, bool getRightID = true)
        {
            var pairStoreID = string.Empty;

            if (string.IsNullOrEmpty(StoreID))
                return pairStoreID;

            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    sqliteConnection.Open();

                    using (SQLiteTransaction sqliteTransaction = sqliteConnection.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                            {
                                sqliteCommand.Transaction = sqliteTransaction;

                                if (getRightID)
                                {
                                    sqliteCommand.CommandText = "SELECT PstID2 FROM tblSync WHERE PstID1 = @id1";
                                    sqliteCommand.Parameters.AddWithValue("@id1", StoreID);
                                }
                                else
                                {
                                    sqliteCommand.CommandText = "SELECT PstID1 FROM tblSync WHERE PstID2 = @id2";
                                    sqliteCommand.Parameters.AddWithValue("@id2", StoreID);
                                }
                                using (var reader = sqliteCommand.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        // Example: a tblSync row with PstID1 "P1" and PstID2 "P2"
                                        // makes GetStorePairID("P1") return "P2" and
                                        // GetStorePairID("P2", false) return "P1".
                                        pairStoreID = reader.GetString(0);
                                    }
                                }
                            }
                            sqliteTransaction.Commit();
                        }
                        catch
                        {
                            sqliteTransaction.Rollback();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            return pairStoreID;
        }

        /// <summary>
        /// GUID counterpart of GetStorePairID. With getRightID, the guid is matched in Guid1 and
        /// Guid2 is returned; otherwise Guid1 is returned for a match in Guid2. Guid.Empty input
        /// returns Guid.Empty without a query. No match also gives Guid.Empty, and so does an error
        /// inside the transaction, which is rolled back without logging.
        /// </summary>
        public static Guid GetStorePairGUID(Guid guid, bool getRightID = true)
        {
            var pairStoreGuid = Guid.Empty;

            if (guid == Guid.Empty)
                return Guid.Empty;

            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    sqliteConnection.Open();

                    using (SQLiteTransaction sqliteTransaction = sqliteConnection.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                            {
                                sqliteCommand.Transaction = sqliteTransaction;

                                if (getRightID)
                                {
                                    sqliteCommand.CommandText = "SELECT Guid2 FROM tblSync WHERE Guid1 = @id1";
                                    // Unlike the string-formatted GUID queries elsewhere, this one
                                    // binds the Guid as a parameter; BinaryGUID=False in the
                                    // connection string binds it as the same hyphenated text.
                                    sqliteCommand.Parameters.AddWithValue("@id1", guid);
                                }
                                else
                                {
                                    sqliteCommand.CommandText = "SELECT Guid1 FROM tblSync WHERE Guid2 = @id2";
                                    sqliteCommand.Parameters.AddWithValue("@id2", guid);
                                }
                                using (var reader = sqliteCommand.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        // Reads the stored hyphenated text back as a Guid value.
                                        pairStoreGuid = reader.GetGuid(0);
                                    }
                                }
                            }
                            sqliteTransaction.Commit();
                        }
                        catch
                        {
                            sqliteTransaction.Rollback();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }

            return pairStoreGuid;
        }

        /// <summary>
        /// Deletes a store pair with all its folders and items inside one transaction; when no pair
        /// matches, the transaction commits having done nothing. An error rolls it back and is
        /// logged.
        /// </summary>
        public static void RemoveStoresMetadata(Guid leftStoreGUID, Guid rightStoreGUID)
        {
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    sqliteConnection.Open();

                    using (SQLiteTransaction sqliteTransaction = sqliteConnection.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                            {
                                sqliteCommand.Transaction = sqliteTransaction;

                                // GetSyncID opens a connection of its own rather than using this
                                // transaction's; it finds the pair by both GUIDs, and on -1 the
                                // transaction commits with nothing deleted.
                                long syncID = GetSyncID(leftStoreGUID, rightStoreGUID);
                                if (syncID >= 0)
                                {
                                    // The tblSync row is deleted first, but the folder and item
                                    // deletes below still work, because they go by syncID and by
                                    // the folder IDs rather than by joining tblSync.
                                    sqliteCommand.CommandText = string.Format("DELETE FROM tblSync WHERE ID = {0}", syncID);
                                    sqliteCommand.ExecuteNonQuery();

                                    // Get Folders
                                    List<Int32> folderIDs = new List<int>();
                                    // Folder IDs are gathered into a list first because this
                                    // command's reader must be closed before the same command can
                                    // run the per-folder DELETEs.
                                    sqliteCommand.CommandText = string.Format("SELECT ID FROM tblFolders WHERE SyncID = {0}", syncID);
                                    using (var reader = sqliteCommand.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            folderIDs.Add(reader.GetInt32(0));
                                        }

                                    }
                                    foreach (var folderID in folderIDs)
                                    {
                                        sqliteCommand.CommandText = string.Format("DELETE FROM tblItems WHERE FolderID = {0}", folderID);
                                        sqliteCommand.ExecuteNonQuery();
                                    }

                                    // Folders go last, after their items, so that the SELECT above
                                    // could still find them; all three steps commit together or
                                    // roll back together.
                                    sqliteCommand.CommandText = string.Format("DELETE FROM tblFolders WHERE SyncID = {0}", syncID);
                                    sqliteCommand.ExecuteNonQuery();
                                }
                            }

                            sqliteTransaction.Commit();
                        }
                        catch
                        {
                            sqliteTransaction.Rollback();
                            // Rethrown so that the outer catch logs the message; the caller still
                            // gets no exception.
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
        }

        /// <summary>
        /// Same removal as the two-GUID overload, but the pair is found by its left GUID alone. One
        /// call removes at most one pair: GetSyncID returns the first tblSync row with that Guid1,
        /// so other pairs that share the left store stay.
        /// </summary>
        public static void RemoveStoresMetadata(Guid leftStoreGuid)
        {
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    sqliteConnection.Open();

                    using (SQLiteTransaction sqliteTransaction = sqliteConnection.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                            {
                                sqliteCommand.Transaction = sqliteTransaction;

                                long syncID = GetSyncID(leftStoreGuid, true);
                                if (syncID >= 0)
                                {
                                    sqliteCommand.CommandText = string.Format("DELETE FROM tblSync WHERE ID = {0}", syncID);
                                    sqliteCommand.ExecuteNonQuery();

                                    // Get Folders
                                    List<Int32> folderIDs = new List<int>();
                                    sqliteCommand.CommandText = string.Format("SELECT ID FROM tblFolders WHERE SyncID = {0}", syncID);
                                    using (var reader = sqliteCommand.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            folderIDs.Add(reader.GetInt32(0));
                                        }

                                    }
                                    foreach (var folderID in folderIDs)
                                    {
                                        sqliteCommand.CommandText = string.Format("DELETE FROM tblItems WHERE FolderID = {0}", folderID);
                                        sqliteCommand.ExecuteNonQuery();
                                    }

                                    sqliteCommand.CommandText = string.Format("DELETE FROM tblFolders WHERE SyncID = {0}", syncID);
                                    sqliteCommand.ExecuteNonQuery();
                                }
                            }

                            sqliteTransaction.Commit();
                        }
                        catch
                        {
                            sqliteTransaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
        }

        /// <summary>
        /// Reads both stored hashes of a folder row into the out parameters. These are assigned
        /// after the try block, so they are set even on failure, and no row gives two empty
        /// strings. Example: if reading Hash2 fails after Hash1 was read, hashLeft holds that hash
        /// and hashRight stays empty, with the error logged.
        /// </summary>
        public static void GetFoldersHash(int folderID, out string hashLeft, out string hashRight)
        {
            string hashLeftTemp = "";
            string hashRightTemp = "";
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        // The ID is quoted as text; SQLite applies the integer column's numeric
                        // affinity to the literal, so '12' still matches the row with ID 12.
                        sqliteCommand.CommandText = string.Format("SELECT Hash1, Hash2 FROM tblFolders WHERE ID = '{0}'", folderID);
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                hashLeftTemp = reader.GetString(0);
                                hashRightTemp = reader.GetString(1);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            hashLeft = hashLeftTemp;
            hashRight = hashRightTemp;
        }

        /// <summary>
        /// Writes both folder hashes. A caller may pass its own connection to reuse it; that
        /// connection is opened if needed but never closed here, while a connection created here is
        /// disposed at the end.
        /// </summary>
        public static void UpdateFolderHash(int folderID, string hashLeft, string hashRight, SQLiteConnection sqliteConnection = null)
        {
            SQLiteConnection ownConnection = null;
            try
            {
                if (sqliteConnection == null)
                {
                    sqliteConnection = ownConnection = FTDbProvider.GetSQLConnection();
                }

                if (sqliteConnection.State != ConnectionState.Open)
                {
                    sqliteConnection.Open();
                }
                using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                {
                    // folderID is formatted into the text while the hashes go as parameters; a
                    // folderID with no row updates nothing and raises no error.
                    sqliteCommand.CommandText = string.Format("UPDATE tblFolders SET Hash1 = @hashLeft, Hash2 = @hashRight WHERE ID = {0}", folderID);
                    sqliteCommand.Parameters.AddWithValue("@hashLeft", hashLeft);
                    sqliteCommand.Parameters.AddWithValue("@hashRight", hashRight);
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            finally
            {
                if (ownConnection != null)
                    ownConnection.Dispose();
            }
        }

        /// <summary>
        /// Records when a pair last synced and in which direction, finding the pair by its two
        /// PstID values. The time is stored as a Windows file time, a 64-bit count of
        /// 100-nanosecond intervals since 1601 in UTC, produced by ToFileTime. No matching pair
        /// means nothing is updated; errors, including a time that ToFileTime cannot represent, are
        /// logged.
        /// </summary>
        public static void UpdateLastSyncTime(int syncDirection, string storeID1, string storeID2, DateTime time)
        {
            try
            {
                using (var sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteConnection.Open();
                        // syncDirection is written unchanged into SyncType; AddFoldersMetadata
                        // creates pairs with SyncType 0.
                        sqliteCommand.CommandText = string.Format("UPDATE tblSync SET LastSyncTime = {0}, SyncType = {1} WHERE PstID1 = @storeID1 AND PstID2 = @storeID2", time.ToFileTime(), syncDirection);
                        sqliteCommand.Parameters.AddWithValue("@storeID1", storeID1);
                        sqliteCommand.Parameters.AddWithValue("@storeID2", storeID2);
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
        }

        /// <summary>
        /// Sets ErrorCount on each pair whose PstID1 equals storeID; PstID2 is not matched. Unlike
        /// most methods here, it has no catch block, so a failure in opening the connection or
        /// running the update reaches the caller.
        /// </summary>
        public static void UpdatePstErrorCount(string storeID, int errorCount)
        {
            using (var sqliteConnection = FTDbProvider.GetSQLConnection())
            {
                using (var sqliteCommand = sqliteConnection.CreateCommand())
                {
                    sqliteConnection.Open();
                    sqliteCommand.CommandText = string.Format("UPDATE tblSync SET ErrorCount = {0} WHERE PstID1 = @storeID", errorCount);
                    sqliteCommand.Parameters.AddWithValue("@storeID", storeID);
                    sqliteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// GUID variant: sets ErrorCount on each pair whose Guid1 equals the formatted storeGUID.
        /// Here too, errors reach the caller.
        /// </summary>
        public static void UpdatePstErrorCount(Guid storeGUID, int errorCount)
        {
            using (var sqliteConnection = FTDbProvider.GetSQLConnection())
            {
                using (var sqliteCommand = sqliteConnection.CreateCommand())
                {
                    sqliteConnection.Open();
                    sqliteCommand.CommandText = string.Format("UPDATE tblSync SET ErrorCount = {0} WHERE Guid1 = '{1}'", errorCount, storeGUID);
                    sqliteCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the error count of the first pair with this left GUID, or -1 when none exists or
        /// its ErrorCount is still NULL, as new rows from AddFoldersMetadata hold it.
        /// </summary>
        public static int GetPstErrorCount(Guid storeGUID)
        {
            int errorCount = -1;

            // No catch block, so database errors reach the caller instead of producing -1.
            using (var sqliteConnection = FTDbProvider.GetSQLConnection())
            {
                using (var sqliteCommand = sqliteConnection.CreateCommand())
                {
                    sqliteCommand.CommandText = string.Format("SELECT ErrorCount FROM tblSync WHERE Guid1 = '{0}'", storeGUID);
                    sqliteConnection.Open();
                    using (var reader = sqliteCommand.ExecuteReader())
                    {
                        if (reader.Read() && !reader.IsDBNull(0))
                        {
                            errorCount = reader.GetInt32(0);
                        }
                    }
                }
            }

            return errorCount;
        }

        /// <summary>
        /// Turns a reader value into text: DBNull becomes an empty string, and anything else
        /// becomes its ToString(). A null reference makes ToString throw, and the catch turns that
        /// into an empty string as well, so GetPassword gets an empty string for a NULL password
        /// and for a missing one alike.
        /// </summary>
        public static string GetString(object value)
        {
            try
            {
                return value != DBNull.Value ? value.ToString() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the password stored for a store file path. It returns an empty string when there
        /// is no row, when the column is NULL, or when the query fails. Only the first row for the
        /// path is read.
        /// </summary>
        public static string GetPassword(string filePath)
        {
            string password = "";
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT Password from tblStores WHERE FilePath = @FilePath";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@FilePath", filePath));
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                password = GetString(reader.GetValue(0));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
            return password;
        }

        /// <summary>
        /// Stores a password for a file path and writes only when needed. Example: with no row for
        /// the path, a row is inserted; a row holding "abc" with password "abc" writes nothing; a
        /// row holding "abc" with "xyz" runs the UPDATE. A stored NULL counts as an empty string
        /// through GetString, so passing an empty password then writes nothing.
        /// </summary>
        public static void SetPassword(string filePath, string password)
        {
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT Password from tblStores WHERE FilePath = @FilePath";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@FilePath", filePath));
                        // Both parameters are bound once, up front, so the same command object can
                        // run the SELECT and then whichever follow-up statement is chosen.
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@Password", password));

                        string query = "";
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                string sql_password = GetString(reader.GetValue(0));
                                if (sql_password != password)
                                {
                                    query = "UPDATE tblStores SET Password = @Password WHERE FilePath = @FilePath";
                                }
                            }
                            else
                            {
                                query = "INSERT INTO tblStores (FilePath, Password) VALUES(@FilePath, @Password)";
                            }
                        }

                        // The reader has been disposed by this point, which the same command needs
                        // before it can execute again; an empty query means the stored password
                        // already matches.
                        if (!string.IsNullOrEmpty(query))
                        {
                            sqliteCommand.CommandText = query;
                            sqliteCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }
        }


        /// <summary>
        /// Prepares the database file: creates its folder, builds the connection string and then
        /// creates or upgrades the schema. A path with no folder part, such as a bare file name,
        /// makes the method return before the connection string is set, so later calls keep
        /// whatever string was there before.
        /// </summary>
        public static void InitDB(string DbPath)
        {
            var dir = Path.GetDirectoryName(DbPath);
            if (string.IsNullOrEmpty(dir))
                return;

            // DirectoryInfo.Create also makes any missing parent folders, and SQLite then creates
            // the database file itself on the first open.
            DirectoryInfo baseDir = new DirectoryInfo(dir);
            if (!baseDir.Exists)
                baseDir.Create();



            if (string.IsNullOrEmpty(""))
            {
                // BinaryGUID=False makes the provider keep Guid values as text rather than as
                // 16-byte blobs, which the string-formatted GUID comparisons in this class depend
                // on.
                ConnectionString = "Data Source=" + DbPath + ";BinaryGUID=False;";
            }
            else
            {
                ConnectionString = string.Format("Data Source={0};Password={1};BinaryGUID=False;", DbPath, "");
            }

            // CreateDB reads the connection string that was just set, so it must follow the
            // assignment.
            CreateDB();
        }

        /// <summary>
        /// Creates each table and index that does not exist yet, then adds columns missing from
        /// older databases, all inside one transaction on one command. IF NOT EXISTS and the column
        /// checks make repeated runs change nothing. A failure rolls back the whole set and is
        /// logged; the exception does not reach InitDB's caller, so a database left without its
        /// schema shows up only as errors in later calls.
        /// </summary>
        private static void CreateDB()
        {
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    sqliteConnection.Open();

                    using (SQLiteTransaction sqliteTransaction = sqliteConnection.BeginTransaction())
                    {
                        try
                        {
                            SQLiteCommand sqliteCommand;
                            using (sqliteCommand = sqliteConnection.CreateCommand())
                            {
                                // tblSyncInfo holds one row per sync run; SetSyncInformation
                                // stores its times as file times and GetSyncInformation reads them
                                // back.
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE TABLE IF NOT EXISTS tblSyncInfo (ID INTEGER PRIMARY KEY AUTOINCREMENT, SyncStartTime INTEGER, SyncFinishTime INTEGER, ScheduledSync TINYINT);");
                                // tblSync holds one row per store pair; its ID is the SyncID that
                                // tblFolders rows refer to.
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE TABLE IF NOT EXISTS tblSync (ID INTEGER PRIMARY KEY AUTOINCREMENT, PstID1 TEXT DEFAULT \"\", PstID2 TEXT DEFAULT \"\", SyncType INTEGER, LastSyncTime INTEGER, ErrorCount INTEGER);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblSync_PstID1_index on tblSync (PstID1);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblSync_PstID2_index on tblSync (PstID2);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE UNIQUE INDEX IF NOT EXISTS tblSync_ID_index on tblSync (ID ASC);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE TABLE IF NOT EXISTS tblStoreIDToPath (ID INTEGER PRIMARY KEY AUTOINCREMENT, PstID TEXT, PstPath TEXT);");
                                // SyncID links each folder pair to its tblSync row; Hash1 and
                                // Hash2 start empty and are written by UpdateFolderHash.
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE TABLE IF NOT EXISTS tblFolders (ID INTEGER PRIMARY KEY AUTOINCREMENT, EntryID1 TEXT DEFAULT \"\", EntryID2 TEXT DEFAULT \"\", SyncID INTEGER DEFAULT \"\", Hash1 TEXT DEFAULT \"\", Hash2 TEXT DEFAULT \"\", Active INTEGER);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblFolders_PstID1_index on tblFolders (EntryID1);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblFolders_PstID2_index on tblFolders (EntryID2);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE UNIQUE INDEX IF NOT EXISTS tblFolders_ID_index on tblFolders (ID ASC);");
                                // tblItems rows point to their folder through FolderID, the key
                                // that RemoveFolderMetadata and RemoveStoresMetadata delete by.
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE TABLE IF NOT EXISTS tblItems (ID INTEGER PRIMARY KEY AUTOINCREMENT, EntryID1 TEXT DEFAULT \"\", Subject1 TEXT DEFAULT \"\", CompanyName1 TEXT DEFAULT \"\", LastModificationTime1 INTEGER, Read2 INTEGER, EntryID2 TEXT DEFAULT \"\", Subject2 TEXT DEFAULT \"\", CompanyName2 TEXT DEFAULT \"\", LastModificationTime2 INTEGER, Read1 INTEGER DEFAULT 0, FolderID INTEGER, UnRead INTEGER DEFAULT -1);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE UNIQUE INDEX IF NOT EXISTS tblItems_ID_index on tblItems (ID ASC);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblItems_EntryID1_index on tblItems (EntryID1);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblItems_EntryID2_index on tblItems (EntryID2);");
                                // tblStores holds the per-path passwords of GetPassword and
                                // SetPassword, and tblStoreHashes below holds the per-path hashes
                                // of GetStoreHash and SetStoreHash.
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE TABLE IF NOT EXISTS tblStores (ID INTEGER PRIMARY KEY AUTOINCREMENT, FilePath TEXT, Password TEXT);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE UNIQUE INDEX IF NOT EXISTS tblStores_ID_index on tblStores (ID ASC);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE TABLE IF NOT EXISTS tblStoreHashes (ID INTEGER PRIMARY KEY AUTOINCREMENT, StorePath TEXT, Hash TEXT);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE UNIQUE INDEX IF NOT EXISTS tblStoreHashes_ID_index on tblStoreHashes (ID ASC);");
                                FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblStoreHashes_StorePath_index on tblStoreHashes (StorePath);");

                                // Add new columns if needed
                                if(!FTDbProvider.TableContainsColumn(ref sqliteCommand, "tblSync", "GUID1"))
                                {
                                    // Added columns come at the end of the table, after
                                    // ErrorCount.
                                    FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "ALTER TABLE tblSync ADD COLUMN Guid1 TEXT DEFAULT NULL;");
                                    FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblSync_Guid1_index on tblSync (Guid1);");
                                }
                                // Checked separately from Guid1, so a database that has one column
                                // but not the other still gets the missing one.
                                if (!FTDbProvider.TableContainsColumn(ref sqliteCommand, "tblSync", "GUID2"))
                                {
                                    FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "ALTER TABLE tblSync ADD COLUMN Guid2 TEXT DEFAULT NULL;");
                                    FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "CREATE INDEX IF NOT EXISTS tblSync_Guid2_index on tblSync (Guid2);");
                                }
                                // Appended after PstPath, which gives the column order ID, PstID,
                                // PstPath, Guid; SetStorePath(Guid, string) relies on that order
                                // in its VALUES list without column names.
                                if (!FTDbProvider.TableContainsColumn(ref sqliteCommand, "tblStoreIDToPath", "GUID"))
                                {
                                    FTDbProvider.ExecuteNonQuery(ref sqliteCommand, "ALTER TABLE tblStoreIDToPath ADD COLUMN Guid TEXT DEFAULT NULL;");
                                }
                            }

                            sqliteTransaction.Commit();
                        }
                        catch (Exception)
                        {
                            sqliteTransaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.Message);
            }
        }

        /// <summary>
        /// Runs one statement on the shared command by replacing its text; the command keeps its
        /// connection, so all schema statements run inside CreateDB's transaction.
        /// </summary>
        private static void ExecuteNonQuery(ref SQLiteCommand cmd, string queryText)
        {
            cmd.CommandText = queryText;
            cmd.ExecuteNonQuery();
        }

        private static bool TableContainsColumn(ref SQLiteCommand cmd, string tableName, string column)
        {
            List<string> tableInfo = new List<string>();

            cmd.CommandText = string.Format("PRAGMA table_info('{0}');", tableName);

            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (reader.HasRows)
                        tableInfo.Add(reader.GetValue(1).ToString());
                }
            }

            if (tableInfo.FindIndex(0, delegate(String c) { return c.ToLower().Equals(column.ToLower()); }) >= 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the path stored for a store GUID, matched through the Guid column with the Guid
        /// bound as a parameter. Guid.Empty gives an empty string at once; no match, a NULL path or
        /// a failure also give an empty string.
        /// </summary>
        public static string GetStorePath(Guid storeGUID)
        {
            string storePath = string.Empty;
            if (storeGUID == Guid.Empty)
                return string.Empty;

            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT PstPath FROM tblStoreIDToPath WHERE Guid=@guid";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@guid", storeGUID));
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                storePath = reader.GetString(0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }

            return storePath;
        }

        /// <summary>
        /// Records the path of a store identified by its PstID: an existing row for that PstID is
        /// updated, otherwise a row is added. Returns false for an empty ID or path and when the
        /// database work fails, and true otherwise.
        /// </summary>
        public static bool SetStorePath(string storeID, string storePath)
        {
            if (string.IsNullOrEmpty(storeID) || string.IsNullOrEmpty(storePath))
                return false;


            try
            {
                int id = -1;
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT ID FROM tblStoreIDToPath WHERE PstID=@id";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@id", storeID));
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Only the first row for this PstID is used; id stays -1 when
                                // there is none, which selects the insert below.
                                id = reader.GetInt32(0);
                            }
                        }


                        if (id >= 0)
                        {
                            // The row is found by its ID, and PstID is written back with the same
                            // value, so in effect only PstPath changes.
                            sqliteCommand.CommandText = "UPDATE tblStoreIDToPath SET PstID=@storeid, PstPath=@path WHERE ID=@id";
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@storeid", storeID));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@id", id));
                            sqliteCommand.ExecuteNonQuery();
                        }
                        else
                        {
                            // The VALUES list fills ID, PstID and PstPath; the Guid column is left
                            // at its default NULL.
                            sqliteCommand.CommandText = "REPLACE INTO tblStoreIDToPath (ID, PstID, PstPath) VALUES(NULL, @storeid, @path)";
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@storeid", storeID));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                            sqliteCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same update-or-insert as the PstID overload, but keyed by the Guid column instead. An
        /// empty path is accepted here and stored as given; only Guid.Empty is refused with false.
        /// </summary>
        public static bool SetStorePath(Guid storeGUID, string storePath)
        {
            if (storeGUID == Guid.Empty)
                return false;


            try
            {
                int id = -1;
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT ID FROM tblStoreIDToPath WHERE Guid=@guid";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@guid", storeGUID));
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                id = reader.GetInt32(0);
                            }
                        }


                        if (id >= 0)
                        {
                            sqliteCommand.CommandText = "UPDATE tblStoreIDToPath SET Guid=@guid, PstPath=@path WHERE ID=@id";
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@guid", storeGUID));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@id", id));
                            sqliteCommand.ExecuteNonQuery();
                        }
                        else
                        {
                            // The VALUES list names no columns, so it depends on the order ID,
                            // PstID, PstPath, Guid that CreateDB's ALTER TABLE produces; rows made
                            // here leave PstID NULL.
                            sqliteCommand.CommandText = "REPLACE INTO tblStoreIDToPath VALUES(NULL, NULL, @path, @guid)";
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@guid", storeGUID));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                            sqliteCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverse of GetStorePath: returns the Guid stored for a path, which must match the stored
        /// text exactly. An empty path, no match or a failure gives Guid.Empty, and a failure is
        /// logged.
        /// </summary>
        public static Guid GetStoreGUID(string storePath)
        {
            Guid storeGUID = Guid.Empty;
            if (string.IsNullOrEmpty(storePath))
                return storeGUID;
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT Guid FROM tblStoreIDToPath WHERE PstPath=@path";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                storeGUID = reader.GetGuid(0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }

            return storeGUID;
        }

        /// <summary>
        /// Maps each pair's left GUID to its right GUID. Rows where either GUID is NULL or empty
        /// are skipped, and when several rows share a left GUID only the first one read is kept.
        /// Example: rows (A, B), (A, C) and (D, NULL) give one entry, A to B. A failure partway
        /// through keeps the entries read so far.
        /// </summary>
        public static Dictionary<Guid, Guid> GetStoreIDList()
        {
            Dictionary<Guid, Guid> resultList = new Dictionary<Guid, Guid>();
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT Guid1, Guid2 FROM tblSync";
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid guid1 = Guid.Empty;
                                Guid guid2 = Guid.Empty;
                                if (!reader.IsDBNull(0))
                                {
                                    guid1 = reader.GetGuid(0);
                                }
                                if (!reader.IsDBNull(1))
                                {
                                    guid2 = reader.GetGuid(1);
                                }

                                if (guid1 != Guid.Empty && guid2 != Guid.Empty && !resultList.ContainsKey(guid1))
                                {
                                    resultList.Add(guid1, guid2);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }
            return resultList;
        }

        /// <summary>
        /// Reads the most recent sync run from tblSyncInfo into the out parameters and also returns
        /// its finish time. The defaults of new DateTime() remain when no suitable row exists.
        /// Unlike most methods here, it has no catch block, so database errors reach the caller.
        /// </summary>
        public static DateTime GetSyncInformation(bool ScheduledSync, out DateTime SyncStartTime, out DateTime SyncFinishTime)
        {
            SyncStartTime = new DateTime();
            SyncFinishTime = new DateTime();

            using (var sqliteConnection = FTDbProvider.GetSQLConnection())
            {
                using (var sqliteCommand = sqliteConnection.CreateCommand())
                {
                    if (ScheduledSync)
                    {
                        // With ScheduledSync, the row with the latest start among scheduled runs
                        // is chosen, and SQLite takes the bare SyncFinishTime from that same row;
                        // it may still be NULL for a run that has not finished.
                        sqliteCommand.CommandText = string.Format("SELECT MAX(SyncStartTime), SyncFinishTime FROM tblSyncInfo WHERE ScheduledSync={0}", 1);
                    }
                    else
                    {
                        // Otherwise, the latest finished run of either kind is chosen by its
                        // finish time, and SyncStartTime is taken from that row.
                        sqliteCommand.CommandText = "SELECT MAX(SyncFinishTime), SyncStartTime FROM tblSyncInfo WHERE (NOT (SyncFinishTime IS NULL))";
                    }
                    sqliteConnection.Open();
                    using (var reader = sqliteCommand.ExecuteReader())
                    {
                        if (ScheduledSync)
                        {
                            // An aggregate query returns one row even on an empty table, with MAX
                            // as NULL, so the IsDBNull test, not Read alone, decides whether a run
                            // was found.
                            if (reader.Read() && !reader.IsDBNull(0))
                            {
                                // FromFileTime turns the stored file time back into local time,
                                // the inverse of the ToFileTime used when writing.
                                SyncStartTime = DateTime.FromFileTime(reader.GetInt64(0));
                                SyncFinishTime = reader.IsDBNull(1) ? new DateTime() : DateTime.FromFileTime(reader.GetInt64(1));
                            }
                        }
                        else
                        {
                            if (reader.Read() && !reader.IsDBNull(0) && !reader.IsDBNull(1))
                            {
                                SyncStartTime = DateTime.FromFileTime(reader.GetInt64(1));
                                SyncFinishTime = reader.IsDBNull(0) ? new DateTime() : DateTime.FromFileTime(reader.GetInt64(0));
                            }
                        }
                    }
                }
            }
            return SyncFinishTime;
        }

        /// <summary>
        /// Starts or finishes a sync run record. A null or negative SyncInfoID inserts a run that
        /// holds the start time and the scheduled flag, and returns its new ID. Any other value
        /// sets the finish time of that row and returns -1, so the ID from the first call is the
        /// one to pass when finishing the run. Failures are logged in full and give -1.
        /// </summary>
        public static long SetSyncInformation(long? SyncInfoID, bool ScheduledSync, DateTime SyncStartTime, DateTime SyncFinishTime)
        {
            long id = -1;
            try
            {
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand cmd = sqliteConnection.CreateCommand())
                    {
                        sqliteConnection.Open();

                        if (SyncInfoID == null || SyncInfoID < 0)
                        {
                            cmd.CommandText = string.Format("INSERT INTO tblSyncInfo (SyncStartTime,  ScheduledSync) VALUES ({0}, {1})", SyncStartTime.ToFileTime(), ScheduledSync ? 1 : 0);

                            cmd.ExecuteNonQuery();
                            // last_insert_rowid() reports the row inserted on this same
                            // connection, so it must run after the INSERT and before the
                            // connection is disposed.
                            cmd.CommandText = "SELECT last_insert_rowid();";

                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    id = reader.GetInt64(0);
                                }
                            }
                        }
                        else
                        {
                            if (ScheduledSync)
                            {
                                cmd.CommandText = string.Format("UPDATE tblSyncInfo SET SyncFinishTime = {0} WHERE ID = {1}", SyncFinishTime.ToFileTime(), SyncInfoID);
                            }
                            else
                            {
                                cmd.CommandText = string.Format("UPDATE tblSyncInfo SET SyncFinishTime = {0} WHERE ID = {1}", SyncFinishTime.ToFileTime(), SyncInfoID);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FTLog.Error(e.ToString());
            }
            return id;
        }

        /// <summary>
        /// Returns the hash stored for a store path, or an empty string for an empty path, no row
        /// or a failure. Trailing backslashes are removed before the lookup, so C:\data\ and
        /// C:\data find the same row; TrimEnd strips every trailing backslash, not just one.
        /// </summary>
        public static string GetStoreHash(string storePath)
        {
            var pathHash = string.Empty;
            if (string.IsNullOrEmpty(storePath))
                return string.Empty;

            if (storePath.EndsWith(@"\"))
                storePath = storePath.TrimEnd(new char[] { '\\' });

            try
            {
                using (var sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (var sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT Hash FROM tblStoreHashes WHERE StorePath=@path";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                pathHash = reader.GetString(0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }

            return pathHash;
        }

        /// <summary>
        /// Records or replaces the hash for a store path. As in GetStoreHash, trailing
        /// backslashes are cut off first, so GetStoreHash finds the path again.
        /// </summary>
        public static void SetStoreHash(string storePath, string fileHash)
        {
            if (string.IsNullOrEmpty(storePath) || string.IsNullOrEmpty(fileHash))
                return;

            if (storePath.EndsWith(@"\"))
                storePath = storePath.TrimEnd(new char[] { '\\' });


            try
            {
                int id = -1;
                using (SQLiteConnection sqliteConnection = FTDbProvider.GetSQLConnection())
                {
                    using (SQLiteCommand sqliteCommand = sqliteConnection.CreateCommand())
                    {
                        sqliteCommand.CommandText = "SELECT ID FROM tblStoreHashes WHERE StorePath=@path";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                        sqliteConnection.Open();
                        using (var reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                id = reader.GetInt32(0);
                            }
                        }


                        // An existing row keeps its ID and StorePath and gets only a new Hash;
                        // otherwise a new row is added.
                        if (id >= 0)
                        {
                            sqliteCommand.CommandText = "UPDATE tblStoreHashes SET Hash=@hash WHERE ID=@id";
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@hash", fileHash));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@id", id));

                            sqliteCommand.ExecuteNonQuery();
                        }
                        else
                        {
                            // The VALUES list follows tblStoreHashes' column order ID, StorePath,
                            // Hash, and ID NULL lets SQLite pick the key.
                            sqliteCommand.CommandText = "REPLACE INTO tblStoreHashes VALUES(NULL, @path, @hash)";
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@hash", fileHash));
                            sqliteCommand.Parameters.Add(new SQLiteParameter("@path", storePath));
                            sqliteCommand.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FTLog.Error(ex.Message);
            }
        }

        #endregion
    }
}
