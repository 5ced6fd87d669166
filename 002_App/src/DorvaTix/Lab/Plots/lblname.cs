using System.Windows.Forms;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// The internal constructor means only this assembly can create instances, and sealing stops
	/// subclassing.
	/// </summary>
	public sealed class BackgroundPlot : Plot2DGeneric
	{
		internal BackgroundPlot()
		{
		}

		internal void A41(System.Drawing.Bitmap bmp)
		{
		}
	}

	public sealed class RenderOptions
	{
		internal RenderOptions()
		{
		}
		internal void A42(System.Drawing.Graphics gph)
		{
		}
	}
}
