/*
 * Holds the task exclusion settings (private, completed and old items, and categories) and reduces
 * them to an MD5 hex fingerprint via the base class. Callers with or without old-item settings
 * each have a constructor, and ConstructHashString builds one string shape for both.
 */
using System;
using System.Collections.Specialized;

namespace JaldaRel.OutlookFilters
{
    public class FTTasksFilter : FTFilter
    {
        public FTTasksFilter( bool excludePrivate, bool excludeCompleted, bool excludeCategories, 
            StringCollection exludedCategories ) 
            : base( excludePrivate, excludeCategories, exludedCategories )
        {
            // Old-item settings stay false and 0 here, which leaves them out of this filter's hash.
            this.ExcludeCompleted = excludeCompleted;
        }

        /// <summary>
        /// Here ExcludeCompleted comes last in the parameter list, after the categories, unlike in
        /// the other constructor.
        /// </summary>
        public FTTasksFilter( bool excludePrivate, bool excludeOldItems, int excludedOldItemsMonthsCount, bool excludeCategories,
            StringCollection exludedCategories, bool excludeCompleted )
            : base( excludePrivate, excludeCategories, exludedCategories )
        {
            this.ExcludeOldItems = excludeOldItems;
            this.ExcludedOldItemsMonthsCount = excludedOldItemsMonthsCount;
            this.ExcludeCompleted = excludeCompleted;
        }

        public bool ExcludeCompleted { get; private set; }
        public bool ExcludeOldItems { get; private set; }
        public int ExcludedOldItemsMonthsCount { get; private set; }

        public override string GetFilterHash()
        {
            return ( ConstructFilterHash( ConstructHashString() ) );
        }

        private string ConstructHashString()
        {
            string hash = String.Empty;
            try
            {
                // The base string is private, completed, then categories. For example,
                // TrueTrueFalse becomes TrueTrueFalseTrue12 when old items are on with 12 months.
                hash = this.ExcludePrivate + this.ExcludeCompleted.ToString() +
                    this.ExcludeCategories;

                // Old-item settings only count when that exclusion is on, so a filter without it
                // keeps the hash of the constructor that has no old-item settings.
                if ( this.ExcludeOldItems )
                {
                    hash += this.ExcludeOldItems.ToString() + this.ExcludedOldItemsMonthsCount;
                }

                if ( this.ExcludeCategories && ( this.ExcludedCategories.Count > 0 ) )
                {
                    foreach ( string category in this.ExcludedCategories )
                    {
                        // Names are appended in collection order with no separator, so reordering
                        // the same categories changes the hash.
                        hash += category;
                    }
                }
            }
            catch
            {
            }
            return ( hash );
        }
    }
}
