/*
 * Collects synchronization counters in one process-wide static holder: a running total plus one
 * StatItem per store GUID, which is created on first lookup. It also turns counts into per-minute
 * rates over the window between SyncStart and SyncFinish. Callers must set both timestamps before
 * asking for a speed. Reset zeroes the totals and drops every store entry but leaves the
 * timestamps as they are.
 */
using System;
using System.Collections.Generic;

namespace JaldaRel.Stats
{
    public static class FTStatistics
    {
        //------------------------------------
        //Общая часть
        public static StatItem Totals = new StatItem();
        public static DateTime SyncStart = new DateTime();
        public static DateTime SyncFinish = new DateTime();

        //------------------------------------
        //Отдельно по хранилищам
        public static Dictionary<Guid, StatItem> StoreStat = new Dictionary<Guid, StatItem>();

        //------------------------------------------------
        //Общие функции для работы с аналитикой
        public static StatItem Store(Guid StoreID)
        {
            // An unknown ID gets a new zeroed StatItem, which is added and returned, so later
            // calls with that ID return the same object and callers can increment its counters in
            // place.
            if (StoreStat.ContainsKey(StoreID))
                return StoreStat[StoreID];
            else
            {
                StoreStat.Add(StoreID, new StatItem());
                return  StoreStat[StoreID];
            }
        }

        public static void Reset()
        {
            // Zeroes the existing Totals object instead of replacing it, so references already
            // held to Totals keep pointing at the live counters.
            Totals.TotalFoldersCount = 0;
            Totals.NewItemsCount = 0;
            Totals.DeletedItemsCount = 0;
            Totals.ChangedItemsCount = 0;
            Totals.ErrItemsCount = 0;
            Totals.TotalItemsFoundCount = 0;
            Totals.TotalCustomFormsCount = 0;
            StoreStat.Clear();
        }
        public static float GetFolderSyncSpeed(StatItem Item)
        {
            TimeSpan Period = SyncFinish - SyncStart;
            float Speed=0;
            try
            {
                // A zero or negative window, such as both timestamps still at their default, gives
                // 0 instead of dividing. For example, 30 folders over 90 seconds gives 30 / 1.5 =
                // 20 per minute.
                if (Period.TotalMinutes > 0)
                    Speed = Item.TotalFoldersCount / (float)Period.TotalMinutes;
            }
            catch { }
            return Speed;
        }
        public static float GetScannedItemsSpeed(StatItem Item)
        {
            TimeSpan Period = SyncFinish - SyncStart;
            float Speed = 0;
            try
            {
                if (Period.TotalMinutes > 0)
                    Speed = Item.TotalItemsFoundCount / (float)Period.TotalMinutes;
            }
            catch { }
            return Speed;
        }
        public static float GetProcessedSyncSpeed(StatItem Item)
        {
            TimeSpan Period = SyncFinish - SyncStart;
            float Speed = 0;
            try
            {
                // Uses the derived TotalItemsCount, so error items and items that were found but
                // not synchronized do not count toward this rate.
                if (Period.TotalMinutes > 0)
                    Speed = Item.TotalItemsCount / (float)Period.TotalMinutes;
            }
            catch { }
            return Speed;
        }
    }
    //------------------------------
    public class StatItem
    {
        public int TotalFoldersCount;
        public int NewItemsCount;
        public int DeletedItemsCount;
        public int ChangedItemsCount;
        public int ErrItemsCount;
        public int TotalItemsFoundCount;
        public int TotalCustomFormsCount;
        //----------
        public int TotalItemsCount
        {
            // For example, 5 new, 2 deleted and 3 changed gives 10; the error, found and custom
            // form counts are not added.
            get
            {
                //У синхронизированных объектов
                return NewItemsCount+DeletedItemsCount+ChangedItemsCount;
            }
        }
        //--------------
        public StatItem()
        {
            TotalFoldersCount = 0;
            NewItemsCount = 0;
            DeletedItemsCount = 0;
            ChangedItemsCount = 0;
            ErrItemsCount = 0;
            TotalItemsFoundCount = 0;
            TotalCustomFormsCount = 0;
        }
    }
}
