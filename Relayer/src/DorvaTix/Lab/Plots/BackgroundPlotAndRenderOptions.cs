using System.ComponentModel;
using System.Drawing.Drawing2D;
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

		internal void Render(System.Drawing.Bitmap bmp)
		{
		}
	}

	/// <summary>
	/// How a plot group is drawn (Drawing Setup); every render hands its Graphics to ApplyTo.
	/// </summary>
	public sealed class RenderOptions
	{
		private SmoothingMode smoothing = SmoothingMode.Default;

		internal RenderOptions()
		{
		}

		[Description("How lines and curves are smoothed (anti-aliased).")]
		[DefaultValue(SmoothingMode.Default)]
		public SmoothingMode Smoothing
		{
			get {return smoothing;}
			set
			{
				// The Graphics refuses Invalid, so it is refused here, in the grid, and not while
				// drawing.
				if(value == SmoothingMode.Invalid)
				{
					throw new System.ArgumentException("SmoothingMode.Invalid cannot be used.");
				}
				smoothing = value;
			}
		}

		internal void ApplyTo(System.Drawing.Graphics gph)
		{
			gph.SmoothingMode = smoothing;
		}
	}
}
