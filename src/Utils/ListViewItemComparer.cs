/*
 * Compares ListView items by the text of one subitem column, defaulting to column 0 ascending. Any
 * order other than Ascending, including None, swaps the arguments to sort descending.
 */
using System.Collections;
using System.Windows.Forms;

namespace Veltebex.AddIn.Utils
{
    internal class ListViewItemComparer : IComparer
    {
        private readonly int col;

        private readonly SortOrder innerOrder;

        public ListViewItemComparer() : this(0, SortOrder.Ascending)
        {
        }

        public ListViewItemComparer(int column, SortOrder order)
        {
            col = column;
            innerOrder = order;
        }

        public int Compare(object x, object y)
        {
            return Compare((ListViewItem)x, (ListViewItem)y);
        }

        public int Compare(ListViewItem x, ListViewItem y)
        {
            // string.Compare here is culture-sensitive, unlike the ordinal comparison in
            // GroupComparer.
            return innerOrder != SortOrder.Ascending ? string.Compare(y.SubItems[col].Text, x.SubItems[col].Text) : string.Compare(x.SubItems[col].Text, y.SubItems[col].Text);
        }
    }
}
