/*
 * Builds a settings fingerprint for a mail filter. The constructor hands the private and category
 * settings to the FTFilter base and keeps the old-item settings here. GetFilterHash joins all of
 * them into one string and passes it to the base's ConstructFilterHash.
 */
using System;
using System.Collections.Specialized;

namespace JaldaRel.OutlookFilters
{
    public class FTMailsFilter : FTFilter
    {
        public FTMailsFilter( bool excludePrivate, bool excludeOldItems, int excludedOldItemsMonthsCount, bool excludeCategories,
            StringCollection exludedCategories )
            : base( excludePrivate, excludeCategories, exludedCategories )
        {
            this.ExcludeOldItems = excludeOldItems;
            this.ExcludedOldItemsMonthsCount = excludedOldItemsMonthsCount;
        }

        public bool ExcludeOldItems { get; private set; }
        /// <summary>
        /// This value goes into the string even when ExcludeOldItems is false, so changing it alone
        /// still changes the fingerprint.
        /// </summary>
        public int ExcludedOldItemsMonthsCount { get; private set; }

        public override string GetFilterHash()
        {
            return ( ConstructFilterHash( ConstructHashString() ) );
        }

        private string ConstructHashString()
        {
            string hash = String.Empty;
            // Any exception is swallowed, and whatever string was built up to that point is
            // returned, possibly empty.
            try
            {
                // Same layout as appointments, so identical settings give the same fingerprint for
                // both filter kinds.
                hash = this.ExcludePrivate + this.ExcludeOldItems.ToString() + this.ExcludedOldItemsMonthsCount +
                    this.ExcludeCategories;

                // Categories are only appended while category exclusion is on.
                if ( this.ExcludeCategories && ( this.ExcludedCategories.Count > 0 ) )
                {
                    foreach ( string category in this.ExcludedCategories )
                    {
                        // Order matters and names run together without separators.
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
