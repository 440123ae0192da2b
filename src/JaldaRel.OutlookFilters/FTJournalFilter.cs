/*
 * Holds the journal exclusion settings (private items, items older than a month count, and
 * categories) and reduces them to an MD5 hex fingerprint via the base class. Only the constructor
 * sets these values, so an instance's hash stays the same for its whole life.
 */
using System;
using System.Collections.Specialized;

namespace JaldaRel.OutlookFilters
{
    public class FTJournalFilter : FTFilter
    {
        public FTJournalFilter( bool excludePrivate, bool excludeOldItems, int excludedOldItemsMonthsCount, bool excludeCategories,
            StringCollection exludedCategories )
            : base( excludePrivate, excludeCategories, exludedCategories )
        {
            this.ExcludeOldItems = excludeOldItems;
            this.ExcludedOldItemsMonthsCount = excludedOldItemsMonthsCount;
        }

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
                // The months count goes in whether or not old-item exclusion is on. For example,
                // private off, old items on, 3 months, and categories off gives FalseTrue3False.
                hash = this.ExcludePrivate + this.ExcludeOldItems.ToString() + this.ExcludedOldItemsMonthsCount +
                    this.ExcludeCategories;

                if ( this.ExcludeCategories && ( this.ExcludedCategories.Count > 0 ) )
                {
                    foreach ( string category in this.ExcludedCategories )
                    {
                        // Names are appended in collection order with no separator, so the same
                        // names in another order give another hash.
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
