/*
 * Compares two list rows by the integer in one column's text, so "9" orders before "10", unlike a
 * text comparison.
 */
using System.Collections;
using System.Windows.Forms;

namespace MenuReaders.Lab.Forms {
	public class IntegerItemComparer : ListViewItemComparerBase,IComparer {
		/// <summary>
		/// The column is the sub-item index read from each row.
		/// </summary>
		public IntegerItemComparer(int column) : base(column) {}

		protected override int OnCompare(ListViewItem item1, ListViewItem item2) {
			// Non-numeric text throws FormatException.
			return int.Parse(item1.SubItems[this.Column].Text).CompareTo(int.Parse(item2.SubItems[this.Column].Text));
		}
	}
}
