using System;
using System.Collections;
using System.Windows.Forms;

namespace JaldaRel.CustomUI
{
    /// <summary>
	/// This class is an implementation of the 'IComparer' interface.
    /// Primary use is to provide a ListView.ListViewItemsSorter class for the List View
	/// </summary>
	public class ListViewSorter : IComparer
	{
        private int Column;

        // Build-in Comparer
        public int Compare( object o1, object o2 ) 
        {
            // Items that are not ListViewItemEx compare as equal, so they keep no defined order
            // relative to others.
            if (!(o1 is ListViewItemEx))
                return(0);
            if (!(o2 is ListViewItemEx))
                return(0);

            ListViewItemEx lvi2=(ListViewItemEx)o2;
            string text2;

            // A sub-item that is a Control or a ListViewSubItem is compared by its Text (Mono's
            // ListViewSubItem.ToString does not carry the text); any other sub-item by its ToString
            // result.
            if (lvi2.SubItems[ByColumn] is Control)
                text2 = ((Control)lvi2.SubItems[ByColumn]).Text;
            else if (lvi2.SubItems[ByColumn] is ListViewItem.ListViewSubItem)
                text2 = ((ListViewItem.ListViewSubItem)lvi2.SubItems[ByColumn]).Text;
            else
                text2=lvi2.SubItems[ByColumn].ToString();

            ListViewItemEx lvi1=(ListViewItemEx)o1;

            string text1;

            if (lvi1.SubItems[ByColumn] is Control)
                text1 = ((Control)lvi1.SubItems[ByColumn]).Text;
            else if (lvi1.SubItems[ByColumn] is ListViewItem.ListViewSubItem)
                text1 = ((ListViewItem.ListViewSubItem)lvi1.SubItems[ByColumn]).Text;
            else
                text1=lvi1.SubItems[ByColumn].ToString();

            // Ascending compares text1 to text2, so A comes before Z; Descending the other way
            // round. Comparison is culture-sensitive string order, so "10" sorts before "9".
            int result = lvi2.ListView.Sorting==SortOrder.Ascending ? 
                String.Compare(text1, text2) : 
                String.Compare(text2, text1);
            LastSort = ByColumn;
            return result;
        }

        public int ByColumn {
            get { return Column; }
            set
                {
                    // Setting the column also records it as the last sorted column.
                    Column = value;
                    LastSort = value;
                }
        }
    
        public int LastSort { get; set; }
   
        public ListViewSorter() 
        {
            LastSort = 0;
        }
    }
}
