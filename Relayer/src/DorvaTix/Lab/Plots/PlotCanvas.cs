using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// The control inside the plot panel that shows the rendered plot area. It paints the last
	/// image the render thread produced and reports the chart's zoom history ("blocks").
	/// </summary>
	public class PlotCanvas : Control
	{
		private Image image;
		private SurfacePlot plotGroup;

		public PlotCanvas()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// Set from the render thread too, so the repaint is posted to the control's thread.
		/// </summary>
		public Image Image
		{
			get {return image;}
			set
			{
				image = value;
				if(!IsHandleCreated)
				{
					return;
				}
				if(InvokeRequired)
				{
					BeginInvoke(new MethodInvoker(InvalidateAll));
				}
				else
				{
					InvalidateAll();
				}
			}
		}

		/// <summary>
		/// A new image follows a change of range or size, so the axes and title around the canvas
		/// (painted by the parent panel) are repainted with it.
		/// </summary>
		private void InvalidateAll()
		{
			Invalidate();
			if(Parent != null)
			{
				Parent.Invalidate();
			}
		}

		internal SurfacePlot PlotGroup
		{
			get {return plotGroup;}
			set {plotGroup = value;}
		}

		/// <summary>
		/// Index of the zoom range shown (SurfacePlot.ZoomIndex), -1 before the first zoom.
		/// </summary>
		public int GetBlockIndex()
		{
			return plotGroup != null ? plotGroup.ZoomIndex : -1;
		}

		/// <summary>
		/// Number of recorded zoom ranges.
		/// </summary>
		public int GetBlockCount()
		{
			return plotGroup != null ? plotGroup.ZoomSteps : 0;
		}

		/// <summary>
		/// Draws the plot image and the legend of the visible plots over its top-left corner.
		/// </summary>
		public void Draw(Graphics g, Font font)
		{
			Image img = image;
			if(img != null)
			{
				lock(img)
				{
					g.DrawImageUnscaled(img, 0, 0);
				}
			}
			if(plotGroup != null)
			{
				plotGroup.DrawLegend(g, font);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Image img = image;
			if(img != null)
			{
				try
				{
					lock(img)
					{
						e.Graphics.DrawImageUnscaled(img, 0, 0);
					}
				}
				catch(ArgumentException)
				{
					// The image was disposed by a newer render between the read and the draw.
				}
			}
			else
			{
				e.Graphics.Clear(BackColor);
			}
			base.OnPaint(e);
		}
	}
}
