using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;
using TelveVo.EcatUi.EcatTree;
using TelveVo.EcatUi.Events;

namespace TelveVo.EcatUi.ListViewSorter {
    #region ListViewColumnSorter
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    internal class ListViewColumnSorter : IComparer {
        /// Specifies the column to be sorted
        private int ColumnToSort;

        /// Specifies the order in which to sort (i.e. 'Ascending').
        private SortOrder OrderOfSort;

        /// Case insensitive comparer object
        private NumberCaseInsensitiveComparer ObjectCompare;
        /// <summary>
        /// Orders items by image index first, then by text, so items sharing an icon sort by name
        /// within their group.
        /// </summary>
        private ImageTextComparer FirstObjectCompare;
        /// <summary>
        /// Parses cell text as dates; text that does not parse sorts as DateTime.MinValue, ahead of
        /// every real date.
        /// </summary>
        private DateComparer DateCompare;

        internal delegate int CompareDelegate(
            ListViewItem x,
            ListViewItem y);
        /// <summary>
        /// Optional per-column comparers indexed by column number; when null or shorter than the
        /// column index, Compare falls back to the built-in rules.
        /// </summary>
        private List<CompareDelegate> comparers;

        /// Class constructor.
        /// </summary>
        public ListViewColumnSorter() {
            // Initialize the column to '0'.
            ColumnToSort = 0;

            // Initialize the sort order to 'ascending'.
            OrderOfSort = SortOrder.Ascending;

            // Initialize the CaseInsensitiveComparer object.
            ObjectCompare = new NumberCaseInsensitiveComparer();
            FirstObjectCompare = new ImageTextComparer();
            DateCompare = new DateComparer();
        }

        /// <summary>
        /// Entry i is used for column i, so the list order must follow the column order of the list
        /// view.
        /// </summary>
        public List<CompareDelegate> Comparers {
            get { return comparers; }
            set { comparers = value; }
        }

        internal int FirstObjectComparison(ListViewItem x, ListViewItem y) {
            return FirstObjectCompare.Compare(x, y);
        }
        internal int ObjectComparison(ListViewItem x, ListViewItem y) {
            // Throws if either item has fewer sub-items than ColumnToSort + 1.
            return ObjectCompare.Compare(x.SubItems[ColumnToSort].Text, y.SubItems[ColumnToSort].Text);
        }
        internal int DateComparison(ListViewItem x, ListViewItem y) {
            return DateCompare.Compare(x.SubItems[ColumnToSort].Text, y.SubItems[ColumnToSort].Text);
        }

        /// <summary>
        /// This method is inherited from the IComparer interface. It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y) {
            // Descending order is applied here, after whichever comparer ran, so per-column
            // comparers should always return an ascending result.
            int compareResult;
            ListViewItem listviewX, listviewY;

            // Cast the objects to be compared to ListViewItem objects
            listviewX = (ListViewItem)x;
            listviewY = (ListViewItem)y;

            // Compare the two items

            if (comparers != null && ColumnToSort < comparers.Count)
                compareResult = comparers[ColumnToSort](listviewX, listviewY);
            else if (ColumnToSort == 0)
                compareResult = FirstObjectCompare.Compare(x, y);
            else
                compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);

            // Calculate correct return value based on object comparison
            if (OrderOfSort == SortOrder.Descending)
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            else
                // Return result of compare operation
                return compareResult;
        }

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        /// <remarks>
        /// The number of the column to which to apply the sorting operation.
        /// </remarks>
        public int SortColumn {
            // Not range checked; a column past the sub-item count makes the fallback comparisons
            // throw.
            set {
                ColumnToSort = value;
            }
            get {
                return ColumnToSort;
            }
        }
        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        /// <remarks>
        /// The order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </remarks>
        public SortOrder Order {
            set {
                OrderOfSort = value;
            }
            get {
                return OrderOfSort;
            }
        }
    }
    #endregion

    #region ImageTextComparer
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    internal class ImageTextComparer : IComparer {

        /// Case insensitive comparer object
        private NumberCaseInsensitiveComparer ObjectCompare;

        /// Class constructor.
        /// </summary>
        public ImageTextComparer() {
            ObjectCompare = new NumberCaseInsensitiveComparer();
        }

        /// <summary>
        /// This method is inherited from the IComparer interface. It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, -1 if 'x' is less image index than 'y', +1 if 'x' is greater then 'y', if image index is the same it compares the text</returns>
        public int Compare(object x, object y) {
            int imageIndexX, imageIndexY;
            ListViewItem listX, listY;

            // Cast the objects to be compared to ListViewItem objects
            listX = (ListViewItem)x;
            imageIndexX = listX.ImageIndex;
            listY = (ListViewItem)y;
            imageIndexY = listY.ImageIndex;


            // Items with ImageIndex -1 sort ahead of every item that has an icon.
            if (imageIndexX < imageIndexY)
                return (-1);
            else if (imageIndexX == imageIndexY)
                return ObjectCompare.Compare(listX.Text, listY.Text);
            else
                return 1;
        }
    }
    #endregion

    #region DateComparer
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    internal class DateComparer : IComparer {

        public DateComparer() {
        }

        /// <summary>
        /// This method is inherited from the IComparer interface. It compares the two strings passed as DateTimes. Invalid dates are treated as DateTime.MinValue.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, -1 if 'x' is less than 'y' and +1 if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y) {
            DateTime X;
            // TryParse uses the current culture, so the same text can parse differently on
            // machines set to other cultures.
            if (!DateTime.TryParse((string)x,out X))
                X = DateTime.MinValue;

            DateTime Y;
            if (!DateTime.TryParse((string)y,out Y))
                Y = DateTime.MinValue;

            // Two unparsable values compare equal to each other.
            if (X < Y)
                return -1;
            else if (X > Y)
                return 1;
            else
                return 0;
        }
    }
    #endregion

    #region NumberCaseInsensitiveComparer
    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    internal class NumberCaseInsensitiveComparer : CaseInsensitiveComparer {

        public NumberCaseInsensitiveComparer() {}

        /// <summary>
        /// This method is inherited from the IComparer interface. It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, -1 if 'x' is less than 'y' and +1 if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y) {
            // A null value sorts before any non-null value.
            if (x == null && y == null) {
                return 0;
            }
            if (x == null && y != null) {
                return -1;
            }
            if (x != null && y == null) {
                return 1;
            }

            int result;
            // Numeric ordering applies only when both values are whole numbers, so "9" sorts
            // before "10"; a number against text falls back to case-insensitive text order, which
            // puts "10" before "9".
            if (x is string && y is string && Ecathelpers.IsWholeNumber((string)x) && Ecathelpers.IsWholeNumber((string)y)) {
                try {
                    // Values are compared as UInt64; a conversion failure such as overflow falls
                    // back to text comparison.
                    result = base.Compare(Convert.ToUInt64(((string)x).Trim()), Convert.ToUInt64(((string)y).Trim()));
                } catch(Exception e) {
                    result = base.Compare(x, y);
                }
            } else {
                return base.Compare(x, y);
            }
            return result;
        }
    }
    #endregion
}
