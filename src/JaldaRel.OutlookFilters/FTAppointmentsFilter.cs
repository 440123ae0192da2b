/*
 * Describes which appointments to leave out (private ones, ones older than a month count, and
 * chosen categories) and reduces those settings to a fingerprint. The constructor sets every
 * value, and GetFilterHash joins them into one string for the base class's MD5 step, so filters
 * with equal settings give equal hashes.
 */
using System;
using System.Collections.Specialized;

namespace JaldaRel.OutlookFilters
{
    public class FTAppointmentsFilter : FTFilter
    {
        public FTAppointmentsFilter( bool excludePrivate, bool excludeOldItems, int excludedOldItemsMonthsCount, bool excludeCategories,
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
                // The first + joins a bool to a string, so bools print as True or False. For
                // example, private on, old items off, 6 months, and categories on with A and B
                // gives TrueFalse6TrueAB.
                hash = this.ExcludePrivate + this.ExcludeOldItems.ToString() + this.ExcludedOldItemsMonthsCount +
                    this.ExcludeCategories;

                if ( this.ExcludeCategories && ( this.ExcludedCategories.Count > 0 ) )
                {
                    foreach ( string category in this.ExcludedCategories )
                    {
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
