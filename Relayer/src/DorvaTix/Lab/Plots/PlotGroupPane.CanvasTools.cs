using System;
using System.Drawing;
using System.Windows.Forms;
using MenuReaders.Lab.Forms;

namespace DorvaTix.Lab.Plots
{
	public partial class PlotGroupPane
	{
		/// <summary>
		/// Where the left button went down, in canvas coordinates; the move and resize tools
		/// measure the drag from here.
		/// </summary>
		private Point dragStart;
		private RectangleF dragRange;

		internal PlotCanvas GetCanvas()
		{
			plotCanvas.PlotGroup = plotGroup;
			return plotCanvas;
		}

		/// <summary>
		/// Builds the code after a plot is switched on; shown fragments list its sections at once.
		/// </summary>
		internal void BuildShownCode()
		{
			BuildCode();
			if(CurrentViewMode != DocumentEditing.ViewMode.Document)
			{
				PopulateTree();
			}
		}

		/// <summary>
		/// "Crop" is the drawing switched off (IsDrawingPaused).
		/// </summary>
		internal bool IsCropEnabled()
		{
			return IsDrawingPaused;
		}

		internal void AddCropChangedHandler(EventHandler handler)
		{
			IsDrawingPausedChanged += handler;
		}

		internal void RemoveCropChangedHandler(EventHandler handler)
		{
			IsDrawingPausedChanged -= handler;
		}

		internal void AddBlockAddedHandler(EventHandler handler)
		{
			RegionSelected += handler;
		}

		internal void RemoveBlockAddedHandler(EventHandler handler)
		{
			RegionSelected -= handler;
		}

		internal void AddToolChangedHandler(EventHandler handler)
		{
			CurrentToolChanged += handler;
		}

		internal void RemoveToolChangedHandler(EventHandler handler)
		{
			CurrentToolChanged -= handler;
		}

		internal PlotTool GetActiveTool()
		{
			return CurrentTool;
		}

		public override SelectionStatus SelectionStatus
		{
			get {return SelectionStatusMgr;}
		}

		/// <summary>
		/// Selects a plot: the first (0) or last (-1 with relative false), or the one after (1)
		/// or before (-1) the selected one, stopping at the ends.
		/// </summary>
		internal void SelectPlot(int step, bool relative)
		{
			int count = plotGroup.Plots.Count;
			if(count == 0)
			{
				return;
			}
			int index;
			if(relative)
			{
				index = plotGroup.Plots.IndexOf(Selection) + step;
				index = Math.Max(0, Math.Min(count - 1, index));
			}
			else
			{
				index = step < 0 ? count - 1 : 0;
			}
			SetSelection(plotGroup.Plots[index]);
		}

		/// <summary>
		/// Back to the range before the first zoom.
		/// </summary>
		internal int ShowFullRange()
		{
			return Step(- plotGroup.ZoomIndex);
		}

		private void plotCanvas_MouseDown(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				dragStart = e.Location;
				dragRange = RectangleF.FromLTRB(plotGroup.XAxis.Minimum, plotGroup.YAxis.Minimum, plotGroup.XAxis.Maximum, plotGroup.YAxis.Maximum);
				if(currentTool == PlotTool.SelectArea)
				{
					// A click without a drag zooms into the pixel under the pointer.
					selectionFrame = new Rectangle(this.plotCanvas.PointToScreen(e.Location), new Size(1, 1));
					ControlPaint.DrawReversibleFrame(selectionFrame, Color.Transparent, FrameStyle.Thick);
				}
			}
		}

		private void plotCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			if(plotGroup == null)
			{
				return;
			}
			PointF pt = plotGroup.ScreenToData(e.Location);
			HintText = string.Format("{0}, {1}", pt.X, pt.Y);
			if(currentTool == PlotTool.Trace)
			{
				TracePlots(e.X);
				return;
			}
			if(e.Button != MouseButtons.Left)
			{
				return;
			}
			SizeF delta = plotGroup.ScreenToDataSize(new SizeF(e.X - dragStart.X, e.Y - dragStart.Y));
			switch(currentTool)
			{
				case PlotTool.SelectArea:
					ClearSelectionFrame();
					Point frameStart = this.plotCanvas.PointToScreen(dragStart);
					Point frameEnd = this.plotCanvas.PointToScreen(e.Location);
					selectionFrame = Rectangle.FromLTRB(Math.Min(frameStart.X, frameEnd.X), Math.Min(frameStart.Y, frameEnd.Y), Math.Max(frameStart.X, frameEnd.X) + 1, Math.Max(frameStart.Y, frameEnd.Y) + 1);
					ControlPaint.DrawReversibleFrame(selectionFrame, Color.Transparent, FrameStyle.Thick);
					break;
				case PlotTool.MoveSelection:
					// The range follows the pointer: dragging right shows smaller x values.
					plotGroup.ZoomTo(dragRange.Left - delta.Width, dragRange.Top + delta.Height, dragRange.Right - delta.Width, dragRange.Bottom + delta.Height, false);
					Refresh();
					break;
				case PlotTool.ResizeHorizontal:
					// Dragging right by 100 pixels halves the x range around the start point.
					ZoomAround(dragRange, plotGroup.ScreenToData(dragStart), (float)Math.Pow(2, -(e.X - dragStart.X) / 100.0), 1);
					break;
				case PlotTool.ResizeVertical:
					// Dragging up by 100 pixels halves the y range.
					ZoomAround(dragRange, plotGroup.ScreenToData(dragStart), 1, (float)Math.Pow(2, (e.Y - dragStart.Y) / 100.0));
					break;
			}
		}

		private void ZoomAround(RectangleF range, PointF center, float fx, float fy)
		{
			plotGroup.ZoomTo(center.X - (center.X - range.Left) * fx, center.Y - (center.Y - range.Top) * fy,
				center.X + (range.Right - center.X) * fx, center.Y + (range.Bottom - center.Y) * fy, false);
			Refresh();
		}

		/// <summary>
		/// Marks, on every visible data plot sorted by x, the point at the pointer's x and lists
		/// the values in the trace window.
		/// </summary>
		private void TracePlots(int x)
		{
			ClearTraceFrames();
			if(traceWindow == null || traceWindow.GetDockSite() == null)
			{
				return;
			}
			Control site = traceWindow.GetDockSite();
			traceFrames = new Rectangle[plotGroup.Plots.Count];
			using(Graphics g = site.CreateGraphics())
			{
				g.Clear(site.BackColor);
				int row = 0;
				foreach(Plot2DBase p in plotGroup.Plots)
				{
					DataPlot d = p as DataPlot;
					if(d != null && d.Visible && d.DataX != null && d.IndexLast >= d.IndexFirst && (d.SortMode & DataSortMode.SortedX) != 0)
					{
						int index = d.FindIndex(plotGroup.ToItemX(x, p), DataSortMode.SortedX);
						if(index >= d.IndexFirst)
						{
							DrawTracePoint(row, Convert.ToSingle(d.DataX.GetValue(index)), Convert.ToSingle(d.DataY.GetValue(index)), g, p, p.Title);
							row ++;
						}
					}
				}
			}
		}
	}
}
