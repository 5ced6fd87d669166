/*
 * Contract for a view whose orientation is set as a DockStyle.
 */
using System.Windows.Forms;

namespace DocumentEditing
{
	public interface IDataView
	{
		DockStyle OrientationSelect
		{
			get;
			set;
		}
	}
}
