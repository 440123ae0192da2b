/*
 * Base for the per-folder filters. It holds the private and category settings and turns a
 * subclass's settings string into a lowercase hex MD5 digest, while its own GetFilterHash returns
 * an empty string.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;

namespace JaldaRel.OutlookFilters
{
    public class FTFilter
    {
        private StringCollection excludedCategories;

        protected FTFilter( bool excludePrivate, bool excludeCategories, StringCollection exludedCategories )
        {
            this.ExcludePrivate = excludePrivate;
            this.ExcludeCategories = excludeCategories;
            this.excludedCategories = exludedCategories;
        }

        public bool ExcludePrivate { get; private set; }
        public bool ExcludeCategories { get; private set; }
        public StringCollection ExcludedCategories
        {
            get
            {
                // A null list from the constructor is replaced by an empty one on first read, so
                // subclasses can test Count without a null check.
                return ( this.excludedCategories ?? ( this.excludedCategories = new StringCollection() ) );
            }
        }

        public virtual string GetFilterHash()
        {
            return ( String.Empty );
        }

        protected static string ConstructFilterHash( string hash )
        {
            try
            {
                MD5 md5 = MD5.Create();
                // Encoding.Default follows the platform's default encoding, so non-ASCII category
                // names may give different bytes, and a different hash, on another system.
                byte[] hashBytes = md5.ComputeHash( Encoding.Default.GetBytes( hash ) );

                StringBuilder sb = new StringBuilder();
                for ( int i = 0; i < hashBytes.Length; i++ )
                {
                    // Each of the 16 digest bytes becomes two hex digits, giving 32 characters.
                    sb.Append( hashBytes[ i ].ToString( "x2" ) );
                }
                md5.Clear();
                return ( sb.ToString() );
            }
            catch
            {
                return ( String.Empty );
            }
        }
    }
}
