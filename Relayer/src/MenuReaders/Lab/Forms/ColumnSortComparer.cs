using System.Collections;
using System.Windows.Forms;

namespace MenuReaders.Lab.Forms {
	/// <summary>
	/// Sorts list view items by the text of one column.
	/// </summary>
	public class ColumnSortComparer : ListViewItemComparerBase, IComparer {
		public ColumnSortComparer(int column) : base(column) {}

		protected override int OnCompare(ListViewItem item1, ListViewItem item2) {
			return string.Compare(item1.SubItems[this.Column].Text, item2.SubItems[this.Column].Text);
		}
	}
}
