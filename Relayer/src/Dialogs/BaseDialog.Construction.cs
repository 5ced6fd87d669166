using System;
using System.Drawing;
using System.Windows.Forms;

using Workbench.Lab;

namespace Dialogs
{
	/// <summary>
	/// The rest of <see cref="BaseDialog"/>: construction.
	/// </summary>
	public partial class BaseDialog
	{
		public BaseDialog()
		{
			// Sited in the host container, so the dialog takes the application's ambient font;
			// Dispose removes it again.
			AppHost.Components.Add(this);

			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			graphics = CreateGraphics();
			baseFontWidth = AppHost.MainWindow != null ? AppHost.MainWindow.AverageCharWidth()
				: (int) Math.Ceiling(graphics.MeasureString("x", Font).Width);
		}
	}
}
