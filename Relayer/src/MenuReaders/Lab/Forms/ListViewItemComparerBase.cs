using System.Collections;
using System.Windows.Forms;
using Workbench.Lab;


namespace MenuReaders.Lab.Forms {

    /// <summary>
    /// Base for column sorters. Subclasses compare two items, and this class applies the
    /// image-index rule for column 0 and flips the result for reverse order.
    /// </summary>
    public abstract class ListViewItemComparerBase : IComparer {
        #region Overrides

        protected abstract int OnCompare(ListViewItem item1, ListViewItem item2);
        #endregion

        #region Public Members

        /// <summary>
        /// Gets the column index.
        /// </summary>
        public int Column {
            get {
                return mColumn;
            }
        }

        /// <summary>
        /// Toggles the sort direction.
        /// </summary>
        public void ToggleSortDirection() {
            mReverse = !mReverse;
        }
        #endregion

        #region Internal Members

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewItemComparerBase"/> class.
        /// </summary>
        protected ListViewItemComparerBase(int column) {
            mColumn = column;
        }

        /// <summary>
        /// Compares the specified items.
        /// </summary>
        /// <param name="x">The item1.</param>
        /// <param name="y">The item2.</param>
        public int Compare(object x, object y) {
            ListViewItem item1 = x as ListViewItem;
            ListViewItem item2 = y as ListViewItem;

            // The test is on x and y. A non-null argument that is not a ListViewItem therefore
            // reaches item1.Text as null.
            if (x != null && y != null) {
                int result;

                // When both column-0 texts satisfy TextUtil.IsEmpty, the items are ordered by
                // ImageIndex. For example, indexes 3 and 1 give 2, and that becomes -2 when the
                // order is reversed.
                if ((mColumn == 0) && TextUtil.IsEmpty(item1.Text) && TextUtil.IsEmpty(item2.Text)) {
                    result = item1.ImageIndex - item2.ImageIndex;
                } else {
                    result = OnCompare(item1, item2);
                }

                if (!mReverse) {
                    return result;
                }
                // Negating the result reverses the order. This relies on OnCompare never returning
                // int.MinValue, because that value negates to itself.
                return -result;
            }
            return 0;
        }
        #endregion

        #region Fields
        private int mColumn;
        private bool mReverse;
        #endregion
    }

}
