/*
 * Holds the contact exclusion settings (private items and a category list) and turns them into an
 * MD5 hex fingerprint through the base class, so equal settings give equal hashes.
 */
using System;
using System.Collections.Specialized;

namespace JaldaRel.OutlookFilters
{
    public class FTContactsFilter : FTFilter
    {
        public FTContactsFilter( bool excludePrivate, bool excludeCategories, StringCollection exludedCategories )
            : base( excludePrivate, excludeCategories, exludedCategories )
        {
        }

        public override string GetFilterHash()
        {
            return ( ConstructFilterHash( ConstructHashString() ) );
        }

        private string ConstructHashString()
        {
            string hash = String.Empty;
            try
            {
                hash = this.ExcludePrivate + this.ExcludeCategories.ToString();
                // Category names count only while category exclusion is on, so a list kept while
                // it is off leaves the hash as, for example, TrueFalse.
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
