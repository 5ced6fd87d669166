/*
 * Holds a two-dimensional chart made of a list of plots, two axes, a plot area and a background
 * layer, and maps data coordinates to pixels inside the plot rectangle. SetPlotArea fixes that
 * rectangle and the per-axis scales, which the coordinate methods, ZoomTo and the render methods
 * all read; until it runs, plotRect is empty and both scales are 1. ZoomTo changes the axis limits
 * and can record them in a history that StepZoom walks. The render methods draw the background,
 * title, axes, grids and then each plot into an image or a caller's Graphics. WriteFile and Load
 * store and restore the chart as XML.
 */
namespace DorvaTix.Lab.Plots 
{
	using System;
	using System.Collections;

	using System.Drawing;
	using System.Drawing.Design;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.Drawing.Text;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using Workbench.Lab;

	public partial class SurfacePlot : BuildFileWriter, IDisposable
	{
		private const string OwnerKey = "SurfacePlotOwner";
		private const string OwnerKeyPrefix = "PlotOwner_";

		/// <summary>
		/// Both scales start at 1 and zoomIndex at -1, which means no zoom has been recorded. Axis
		/// titles are copied from the axis names only after LinkAxesAndPlots has run.
		/// </summary>
		public SurfacePlot()
		{
			Plots = new ArrayList();
			xAxis = new Plot2DAxis();
			yAxis = new Plot2DAxis();
			area = new Plot2DArea();
			background = new BackgroundPlot();
			scaleX = 1;
			scaleY = 1;
			zoomHistory = new ArrayList(10);
			zoomIndex = -1;
			options = new RenderOptions();

			background.Title = PlotStrings.GetString("Plot.Background");
			background.Visible = false;
			LinkAxesAndPlots();
			xAxis.Title = xAxis.Name;
			yAxis.Title = yAxis.Name;
		}

		/// <summary>
		/// Only these three plot types are declared for XML; WriteFile refuses any DataPlot before
		/// writing.
		/// </summary>
		[XmlElement(typeof(XYTPlot)),
			XmlElement(typeof(PolarPlot)),
			XmlElement(typeof(FXPlot))]
		public ArrayList Plots;

		private Plot2DAxis	xAxis;
		private Plot2DAxis	yAxis;
		private Plot2DArea	area;
		private BackgroundPlot	background;

		/// <summary>
		/// plotRect is in pixels and is set by SetPlotArea; scaleX and scaleY are pixels per data
		/// unit.
		/// </summary>
		private Rectangle	plotRect;
		private float		scaleX;
		private float		scaleY;

		/// <summary>
		/// zoomHistory holds data-space rectangles; zoomIndex points at the entry now shown.
		/// </summary>
		private ArrayList	zoomHistory;
		private int			zoomIndex;

		private RenderOptions			options;

		#region ISerialise

		public static SurfacePlot Load(string fileName)
		{
			SurfacePlot chart2D = ObjectStorage.ReadXmlFile(fileName, typeof(SurfacePlot)) as SurfacePlot;
			// LinkAxesAndPlots runs again after loading, as in the constructor, so it also applies to
			// the deserialized state.
			chart2D.LinkAxesAndPlots();
			return chart2D;
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Disposes every plot in Plots, then the background, area and both axes held at the time
		/// of the call.
		/// </summary>
		public void Dispose()
		{
			foreach(Plot2DBase plot in Plots)
			{
				plot.Dispose();
			}
			background.Dispose();
			area.Dispose();
			xAxis.Dispose();
			yAxis.Dispose();
		}

		#endregion

		#region Public Properties

		public Plot2DArea Area
		{
			get {return area;}
			set 
			{
				// Null is rejected because the mapping and rendering code uses these parts without
				// checks.
				if(value == null)
				{
					throw new ArgumentNullException("value");
				}
				area = value;
			}
		}

		public Plot2DAxis XAxis
		{
			get {return xAxis;}
			set 
			{
				if(value == null)
				{
					throw new ArgumentNullException("value");
				}
				xAxis = value;
			}
		}

		public Plot2DAxis YAxis
		{
			get {return yAxis;}
			set 
			{
				if(value == null)
				{
					throw new ArgumentNullException("value");
				}
				yAxis = value;
			}
		}

		public BackgroundPlot Background
		{
			get {return background;}
			set 
			{
				if(value == null)
				{
					throw new ArgumentNullException("value");
				}
				background = value;
			}
		}

		#endregion

		#region Public Methods

		public PointF DataToScreen(PointF pt)
		{
			// Screen y grows downward, so y is measured down from the Maximum of the y
			// axis. For example, with an x Minimum of 10 and scaleX 2, data x 15 maps to screen x
			// 10.
			return new PointF((pt.X - xAxis.Minimum) * scaleX, (yAxis.Maximum - pt.Y) * scaleY);
		}

		/// <summary>
		/// Inverse of DataToScreen: screen x 10 with scaleX 2 and an x Minimum of 10 gives data x
		/// 15, and y becomes Maximum minus y divided by scaleY.
		/// </summary>
		public PointF ScreenToData(PointF pt)
		{
			return new PointF(pt.X / scaleX + xAxis.Minimum, -(pt.Y / scaleY - yAxis.Maximum));
		}

		/// <summary>
		/// A size has no origin, so each side is only divided by its scale and the height stays
		/// positive.
		/// </summary>
		public SizeF ScreenToDataSize(SizeF sz)
		{
			return new SizeF(sz.Width / scaleX, sz.Height / scaleY);
		}

		public float ScaleX
		{
			get {return scaleX;}
		}
		
		public float ScaleY
		{
			get {return scaleY;}
		}

		/// <summary>
		/// Maps a screen x into the plot's own units by undoing its Offset and ScaleFactor: x 20,
		/// scaleX 2, Minimum 0, Offset 5 and ScaleFactor 2 give (10 - 5) / 2 = 2.5.
		/// </summary>
		public float ToItemX(float x, Plot2DBase p)
		{
			return (x / scaleX + xAxis.Minimum - p.Offset.X) / p.ScaleFactor.Width;
		}

		public float ToItemY(float y, Plot2DBase p)
		{
			return (y / -scaleY + yAxis.Maximum - p.Offset.Y) / p.ScaleFactor.Height;
		}

		/// <summary>
		/// Goes the other way, from the plot's units to the screen, so 2.5 from the ToItemX example
		/// returns to (2.5 * 2 + 5 - 0) * 2 = 20.
		/// </summary>
		public PointF ToItemPoint(PointF pt, Plot2DBase p)
		{
			return new PointF(
				(pt.X * p.ScaleFactor.Width + p.Offset.X - xAxis.Minimum) * scaleX,
				(yAxis.Maximum - pt.Y * p.ScaleFactor.Height - p.Offset.Y) * scaleY);
		}

		/// <summary>
		/// The corners can come in any order; they are sorted into minimum and maximum first.
		/// </summary>
		public void ZoomTo(float x1, float y1, float x2, float y2, bool record)
		{
			float minX = Math.Min(x1, x2),
				maxX = Math.Max(x1, x2),
				minY = Math.Min(y1, y2),
				maxY = Math.Max(y1, y2);
			if(record)
			{
				// Recording after stepping back drops the entries ahead of the current one, as in
				// an undo list.
				if(zoomIndex >= 0 && zoomIndex < zoomHistory.Count - 1)
				{
					zoomHistory.RemoveRange(zoomIndex + 1, zoomHistory.Count - zoomIndex - 1);
				}
				// The first recorded zoom saves the current limits first, so StepZoom can return
				// to them; from an empty history one zoom leaves two entries and index 1.
				if(zoomIndex < 0)
				{
					zoomHistory.Add(RectangleF.FromLTRB(xAxis.Minimum, yAxis.Minimum, xAxis.Maximum, yAxis.Maximum));
				}
				zoomHistory.Add(RectangleF.FromLTRB(minX, minY, maxX, maxY));
				zoomIndex = zoomHistory.Count - 1;
			}
			xAxis.Minimum = minX;
			xAxis.Maximum = maxX;
			yAxis.Minimum = minY;
			yAxis.Maximum = maxY;

			// This is float division, so a zero Span gives infinity or NaN rather than
			// an exception.
			scaleX = plotRect.Width / xAxis.Span;
			scaleY = plotRect.Height / yAxis.Span;
		}

		public void ZoomTo(RectangleF rc, bool record)
		{
			ZoomTo(rc.Left, rc.Top, rc.Right, rc.Bottom, record);
		}

		/// <summary>
		/// Moves by any signed amount, usually -1 or 1, and returns the index it lands on.
		/// </summary>
		public int StepZoom(int direction)
		{
			zoomIndex += direction;
			// The index is clamped to the recorded range, and the entry it lands on is applied
			// without being recorded again. With no recorded zoom it stays -1 and nothing changes.
			if(zoomIndex < 0)
			{
				zoomIndex = 0;
			}
			if(zoomIndex >= zoomHistory.Count - 1)
			{
				zoomIndex = zoomHistory.Count - 1;
			}
			if(zoomIndex >= 0)
			{
				ZoomTo((RectangleF)zoomHistory[zoomIndex], false);
			}
			return zoomIndex;
		}

		public int ZoomIndex
		{
			get	{return zoomIndex;}
		}

		/// <summary>
		/// The count includes the saved starting rectangle.
		/// </summary>
		public int ZoomSteps
		{
			get	{return zoomHistory.Count;}
		}

		/// <summary>
		/// Returns null without a control; otherwise the caller owns the returned image.
		/// </summary>
		public Image RenderImage(Control ctl, bool bEmf)
		{
			if(ctl == null)
			{
				return null;
			}
			Graphics grfx = null;
			IntPtr ptr = IntPtr.Zero;
			Image img;
			// The metafile is tied to the control's device context, which stays open during
			// drawing and is released in the finally block.
			if(bEmf)
			{
				grfx = ctl.CreateGraphics();
				ptr = grfx.GetHdc();
				img = new Metafile(ptr, EmfType.EmfOnly);
			}
			else
			{
				img = new Bitmap(ctl.ClientSize.Width, ctl.ClientSize.Height);
			}
			Graphics g = Graphics.FromImage(img);
			options.ApplyTo(g);
			Color color = area.BackColor;
			if(bEmf)
			{
				if(color != Color.Transparent)
				{
					using(SolidBrush brush = new SolidBrush(color))
					{
						g.FillRectangle(brush, ctl.ClientRectangle);
					}
				}
			}
			else
			{
				// A bitmap is always cleared to a solid colour, with white replacing a transparent
				// background, while a metafile leaves a transparent background unpainted.
				if(color == Color.Transparent)
				{
					color = Color.White;
				}
				g.Clear(color);
			}
			if(area.AreaColor != Color.Transparent)
			{
				using(SolidBrush brush = new SolidBrush(area.AreaColor))
				{
					g.FillRectangle(brush, plotRect);
				}
			}
			try
			{
				if(background != null && background.Visible)
				{
					// The background renders into its own plotRect-sized bitmap, which is then
					// placed at the area's top-left padding.
					Bitmap bmp = new Bitmap(plotRect.Width, plotRect.Height);
					background.Render(bmp);
					g.DrawImageUnscaled(bmp, area.Padding.Left, area.Padding.Top);
					bmp.Dispose();
				}
				StringFormat fmt = new StringFormat();
				fmt.Alignment = StringAlignment.Center;
				using(SolidBrush brush = new SolidBrush(area.TitleForeColor))
				{
					g.DrawString(area.Title, area.TitleFont, brush, ctl.Width / 2, 0, fmt);
				}
				fmt.Dispose();
				xAxis.DrawAxis(g);
				yAxis.DrawAxis(g);

				xAxis.DrawGrid(g);
				yAxis.DrawGrid(g);

				// Curves are clipped to the plot rectangle so they cannot spill over the axes or
				// the title.
				g.SetClip(plotRect);
				foreach(Plot2DBase plot in Plots)
				{
					plot.DrawCurve(g, area.Padding.Left, area.Padding.Top);
				}
				g.ResetClip();
			}
			finally
			{
				g.Dispose();
				if (grfx != null)
				{
					grfx.ReleaseHdc(ptr);
					grfx.Dispose();
				}
			}
			return img;
		}

		/// <summary>
		/// Draws only the title, centred over plotRect, and the axes into the caller's Graphics,
		/// after changing its settings through options.ApplyTo.
		/// </summary>
		public void DrawTitle(Graphics gph)
		{
			options.ApplyTo(gph);
			StringFormat fmt = new StringFormat();
			fmt.Alignment = StringAlignment.Center;
			using(SolidBrush brush = new SolidBrush(area.TitleForeColor))
			{
				gph.DrawString(area.Title, area.TitleFont, brush, plotRect.Left + plotRect.Width / 2, 0, fmt);
			}
			fmt.Dispose();
			xAxis.DrawAxis(gph);
			yAxis.DrawAxis(gph);
		}

		/// <summary>
		/// The bitmap covers only plotRect, with its origin at the rectangle's top-left corner.
		/// </summary>
		public Bitmap RenderToBitmap()
		{
			Bitmap bmp = new Bitmap(plotRect.Width, plotRect.Height);
			Graphics g = Graphics.FromImage(bmp);
			options.ApplyTo(g);
			// The fill colour falls back from AreaColor to BackColor and then to the system window
			// colour.
			Color color = area.AreaColor;
			if(color == Color.Transparent)
			{
				color = area.BackColor;
			}
			if(color == Color.Transparent)
			{
				color = SystemColors.Window;
			}
			g.Clear(color);
			try
			{
				if(background != null && background.Visible)
				{
					background.Render(bmp);
				}
				// Grids are drawn in control coordinates, so the shift moves them into the bitmap:
				// with plotRect.Left 40, a grid line at x 40 lands at x 0. The second translation
				// cancels the first before the curves are drawn at offset 0.
				g.TranslateTransform(-plotRect.Left, -plotRect.Top);
				xAxis.DrawGrid(g);
				yAxis.DrawGrid(g);
				g.TranslateTransform(plotRect.Left, plotRect.Top);
				foreach(Plot2DBase plot in Plots)
				{
					plot.DrawCurve(g, 0, 0);
				}
			}
			finally
			{
				g.Dispose();
			}
			return bmp;
		}

		/// <summary>
		/// Draws nothing if either argument is null. Each visible plot gets a row fnt.Height + 4
		/// pixels tall: a 44-pixel sample strip, an optional marker centred at 22 and the title
		/// from x 48. A 12-pixel font gives rows centred at 8, 24, 40.
		/// </summary>
		public void DrawLegend(Graphics gph, Font fnt)
		{
			if(gph != null && fnt != null)
			{
				int rowHeight = fnt.Height + 4;
				int rowY = rowHeight / 2;

				int count = 0;
				foreach(Plot2DBase plot in Plots)
				{
					if(plot.Visible)
					{
						count ++;
					}
				}
				// Only the sample strip is filled, and only when there is at least one visible
				// row.
				if(count > 0)
				{
					using (SolidBrush brush = new SolidBrush(area.AreaColor))
					{
						gph.FillRectangle(brush, 0, 0, 44, rowHeight * count);
					}
				}
				
				StringFormat fmt0 = new StringFormat();
				fmt0.LineAlignment = StringAlignment.Center;

				StringFormat fmt1 = new StringFormat(fmt0);
				fmt1.Alignment = StringAlignment.Center;
				foreach(Plot2DBase plot in Plots)
				{
					if(plot.Visible)
					{
						gph.DrawString(
							plot.Title, fnt, 
							SystemBrushes.ControlText, 
							48, rowY, fmt0);
						if (plot.LineVisible)
						{
							using (Pen pen = plot.CreateLinePen())
							{
								gph.DrawLine(pen, 0, rowY, 44, rowY);
							}
						}
						// A PointCharacter of 0 means the plot shows no marker in the legend.
						if(plot.PointCharacter != 0)
						{
							using (SolidBrush brush = new SolidBrush(plot.ForeColor))
							{
								gph.DrawString(
									plot.PointCharacter.ToString(),
									plot.DrawFont, brush, 22, rowY, fmt1);
							}
						}
						rowY += rowHeight;
					}
				}
				fmt0.Dispose();
				fmt1.Dispose();
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Has the background and each plot save their parameters.
		/// </summary>
		protected override void RetrieveParameters()
		{
			background.SaveParameters();
			foreach(Plot2DBase plot in Plots)
			{
				plot.SaveParameters();
			}
		}

		protected override void WriteFile(string fileName)
		{
			// The file holds the formula plots Plots lists; series plots keep their data only in
			// memory, so a group with them is refused before the file is touched.
			foreach(Plot2DBase plot in Plots)
			{
				if(plot is DataPlot)
				{
					throw new NotSupportedException(PlotStrings.GetString("Text.SeriesNotSaved"));
				}
			}
			ObjectStorage.WriteXmlFile(this, fileName);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Scales come from the current axis spans; a width of 400 over a span of 20 gives 20
		/// pixels per unit. ZoomTo later reuses this rectangle.
		/// </summary>
		internal void SetPlotArea(Rectangle plotAreaRect)
		{
			plotRect = plotAreaRect;
			scaleX = plotAreaRect.Width / xAxis.Span;
			scaleY = plotAreaRect.Height / yAxis.Span;

			xAxis.SetPlotArea(plotAreaRect);
			yAxis.SetPlotArea(plotAreaRect);
		}

		#endregion

		#region Plots

		public void AddPlot(Plot2DBase p)
		{
			// A null plot is ignored. Otherwise the plot's Chart is set to this chart.
			if(p != null)
			{
				Plots.Add(p);
				p.Chart = this;
			}
		}

		#endregion

		/// <summary>
		/// Applied to each Graphics at the start of every render and draw method.
		/// </summary>
		public RenderOptions Options
		{
			get {return options;}
			set {options = value;}
		}
	}
}
