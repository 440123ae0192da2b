/*
 * Tests FTStatistics per-store counters and per-minute speeds, plus each filter's GetFilterHash.
 * The statistics are static, so their tests run in the "FTStatistics" collection. The hashes are
 * checked against the lowercase hex MD5 of the filter's settings written out one after another,
 * such as "TrueTrue6True" followed by the category names.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using JaldaRel.OutlookFilters;
using JaldaRel.Stats;
using Xunit;

namespace JaldaRel.Tests
{
    [Collection("FTStatistics")]
    public class StatsTests
    {
        [Fact]
        public void StoreCounters_AddUpAndReset()
        {
            var store = Guid.NewGuid();
            FTStatistics.Store(store).NewItemsCount = 2;
            FTStatistics.Store(store).DeletedItemsCount = 3;
            FTStatistics.Store(store).ChangedItemsCount = 4;
            FTStatistics.Store(store).ErrItemsCount = 5;
            var totals = FTStatistics.Totals;
            totals.TotalFoldersCount = 7;

            // The total is new plus deleted plus changed, 2 + 3 + 4 = 9. The 5 error items are not
            // counted.
            Assert.Equal(9, FTStatistics.Store(store).TotalItemsCount);
            // Reset zeroes Totals in place, so the held reference stays valid. It also empties
            // StoreStat, so Store then gives a new zeroed item.
            FTStatistics.Reset();

            Assert.Same(totals, FTStatistics.Totals);
            Assert.Equal(0, totals.TotalFoldersCount);
            Assert.Empty(FTStatistics.StoreStat);
            Assert.Equal(0, FTStatistics.Store(store).NewItemsCount);
        }

        [Fact]
        public void Speeds_ArePerMinuteOverThePeriod_AndZeroWithoutOne()
        {
            var item = new StatItem { TotalFoldersCount = 30, TotalItemsFoundCount = 60, NewItemsCount = 3, ChangedItemsCount = 6 };
            FTStatistics.SyncStart = new DateTime(2020, 1, 1, 10, 0, 0);
            // 90 seconds is 1.5 minutes: 30 folders give 20, 60 scanned items give 40, and 3 new
            // plus 6 changed give 6 per minute.
            FTStatistics.SyncFinish = FTStatistics.SyncStart.AddSeconds(90);

            Assert.Equal(20f, FTStatistics.GetFolderSyncSpeed(item));
            Assert.Equal(40f, FTStatistics.GetScannedItemsSpeed(item));
            Assert.Equal(6f, FTStatistics.GetProcessedSyncSpeed(item));

            // A finish before the start gives no valid period, and every speed returns 0.
            FTStatistics.SyncFinish = FTStatistics.SyncStart.AddSeconds(-1);
            Assert.Equal(0f, FTStatistics.GetFolderSyncSpeed(item));
            Assert.Equal(0f, FTStatistics.GetScannedItemsSpeed(item));
            Assert.Equal(0f, FTStatistics.GetProcessedSyncSpeed(item));
        }
    }

    public class FiltersTests
    {
        private class PlainFilter : FTFilter
        {
            public PlainFilter() : base(true, true, null)
            {
            }
        }

        private static string Md5(string text)
        {
            // Encoding.Default is used for the bytes, and the dashes are dropped so the result
            // matches the filters' lowercase 32-digit form.
            var hash = MD5.Create().ComputeHash(Encoding.Default.GetBytes(text));
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }

        private static StringCollection Categories()
        {
            return new StringCollection { "Work", "Home" };
        }

        [Fact]
        public void GetFilterHash_IsTheMd5OfEachFiltersSettings()
        {
            Assert.Equal(Md5("TrueTrueWorkHome"), new FTContactsFilter(true, true, Categories()).GetFilterHash());
            Assert.Equal(Md5("FalseTrue6TrueWorkHome"), new FTMailsFilter(false, true, 6, true, Categories()).GetFilterHash());
            Assert.Equal(Md5("TrueTrue12False"), new FTAppointmentsFilter(true, true, 12, false, Categories()).GetFilterHash());
            Assert.Equal(Md5("FalseFalse3True"), new FTJournalFilter(false, false, 3, true, null).GetFilterHash());
            Assert.Equal(Md5("TrueFalseTrueWorkHome"), new FTTasksFilter(true, false, true, Categories()).GetFilterHash());
            // The six-argument tasks constructor writes a different sequence and leaves the
            // categories out. With its second flag off, the number is dropped too.
            Assert.Equal(Md5("FalseTrueFalseTrue9"), new FTTasksFilter(false, true, 9, false, Categories(), true).GetFilterHash());
            Assert.Equal(Md5("FalseTrueFalse"), new FTTasksFilter(false, false, 9, false, Categories(), true).GetFilterHash());
            // Null categories still give a full 32-digit hash.
            Assert.Matches("^[0-9a-f]{32}$", new FTContactsFilter(false, false, null).GetFilterHash());
        }

        [Fact]
        public void Categories_CountOnlyWhileExcludeCategoriesIsOn()
        {
            // Categories change the hash only while the second flag, category exclusion, is on.
            Assert.Equal(new FTContactsFilter(true, false, null).GetFilterHash(), new FTContactsFilter(true, false, Categories()).GetFilterHash());
            Assert.NotEqual(new FTContactsFilter(true, true, null).GetFilterHash(), new FTContactsFilter(true, true, Categories()).GetFilterHash());
            // The base FTFilter hashes to an empty string. Null categories come back as an empty
            // collection, not null.
            Assert.Empty(new PlainFilter().GetFilterHash());
            Assert.Empty(new PlainFilter().ExcludedCategories);
        }
    }
}
