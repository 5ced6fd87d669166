/*
 * Hosts one plot group document in a docked pane: it loads the group from its file or creates a
 * new one, lays out a resizable panel holding a canvas, and shows the group rendered to a bitmap
 * on that canvas. Every redraw goes through StartDrawing, which first stops the current render and
 * then starts a background thread running DrawPlot, directly or after a short pause. The
 * drawingThread field names the one render allowed to publish its image, and renderLock lets only
 * one render run at a time. Edits such as property changes, adding, deleting or pasting plots,
 * loading compiled code, zooming and resizing all end in such a redraw. ReadFile relies on the
 * panel and canvas that OnCreateControls builds.
 */
using System;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using Workbench.Lab.ToolPanes;
using MenuReaders.Lab.Forms;
using DocumentEditing;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots
{
	public partial class PlotGroupPane : CodeDocumentPane
	{
		/// <summary>
		/// Read and written only through IsDrawingPaused; while true, StartDrawing launches no background
		/// render.
		/// </summary>
		private bool isDrawingPaused;

		/// <summary>
		/// The accessors are synchronized, so on this instance they lock the pane itself while a
		/// subscriber is added or removed. The IsDrawingPaused setter raises the event only when
		/// the value really changes.
		/// </summary>
		public event EventHandler IsDrawingPausedChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add {isDrawingPausedChanged += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove {isDrawingPausedChanged -= value;}
		}
		private EventHandler isDrawingPausedChanged;

		/// <summary>
		/// Raised by the CurrentTool setter only on a real change, after the canvas cursor has been
		/// updated.
		/// </summary>
		public event EventHandler CurrentToolChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { currentToolChanged += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove { currentToolChanged -= value;}
		}
		private EventHandler currentToolChanged;

		/// <summary>
		/// Raised after a SelectArea drag has zoomed the group, before the pane refreshes.
		/// </summary>
		public event EventHandler RegionSelected
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { regionSelected += value;}
			[MethodImpl(MethodImplOptions.Synchronized)] remove { regionSelected -= value;}
		}
		/// <summary>
		/// Screen coordinates, as ControlPaint.DrawReversibleFrame expects. A reversible frame
		/// drawn twice over the same rectangle restores the screen, so this remembers what must be
		/// drawn again to erase it.
		/// </summary>
		private Rectangle selectionFrame = Rectangle.Empty;

		/// <summary>
		/// One screen frame per trace point, indexed as in DrawTracePoint; Empty entries have
		/// nothing on screen, and null means there is nothing to erase.
		/// </summary>
		private Rectangle[] traceFrames = null;
		private EventHandler regionSelected = null;
		
		/// <summary>
		/// When set, OnDrawingComplete enables the canvas again and clears this flag.
		/// </summary>
		private bool canvasLocked;
		/// <summary>
		/// Static, so every pane shares one trace window. It is created the first time Trace is
		/// chosen, hides instead of closing, and is closed when any pane picks another tool.
		/// </summary>
		private static ToolPane traceWindow = null;
		/// <summary>
		/// Between SetBatchMode(true) and SetBatchMode(false), AddPlot only adds plots and leaves
		/// context, selection, redraw and Modified to the closing call.
		/// </summary>
		private bool addingBatch;
		/// <summary>
		/// The loaded document; set by ReadFile and null after Reset or Dispose.
		/// </summary>
		private SurfacePlot plotGroup;
		/// <summary>
		/// Set while a background render runs. StopDrawing aborts it (under Mono it lets it finish
		/// unseen), and DrawPlot clears it when it finishes.
		/// </summary>
		private Thread drawingThread;
		/// <summary>
		/// Held for the whole of DrawPlot, so a newer render waits until the older one has finished
		/// or left.
		/// </summary>
		private readonly object renderLock = new object();
		private IContainer components = null;
		private FocusableControl plotPanel;
		private PlotCanvas plotCanvas;
		private ControlResizer resizer;
		private PlotTool currentTool;
		/// <summary>
		/// Eight rows of six shades, ordered light to dark; CurrentColor takes shade 2 or shade 3
		/// of a row.
		/// </summary>
		static PlotGroupPane()
		{
			palettes = new Color[][]
			{
				new Color[] { Color.FromArgb(192, 192, 255), Color.FromArgb(128, 128, 255), Color.Blue, Color.FromArgb(0, 0, 192), Color.Navy, Color.FromArgb(0, 0, 64) },
				new Color[] { Color.FromArgb(255, 192, 192), Color.FromArgb(255, 128, 128), Color.Red, Color.FromArgb(192, 0, 0), Color.Maroon, Color.FromArgb(64, 0, 0) },
				new Color[] { Color.FromArgb(192, 255, 192), Color.FromArgb(128, 255, 128), Color.Lime, Color.FromArgb(0, 192, 0), Color.Green, Color.FromArgb(0, 64, 0) },
				new Color[] { Color.FromArgb(255, 192, 255), Color.FromArgb(255, 128, 255), Color.Fuchsia, Color.FromArgb(192, 0, 192), Color.Purple, Color.FromArgb(64, 0, 64) },
				new Color[] { Color.FromArgb(255, 224, 192), Color.FromArgb(255, 192, 128), Color.FromArgb(255, 128, 0), Color.FromArgb(192, 64, 0), Color.FromArgb(128, 64, 0), Color.FromArgb(128, 64, 64) },
				new Color[] { Color.FromArgb(192, 255, 255), Color.FromArgb(128, 255, 255), Color.Cyan, Color.FromArgb(0, 192, 192), Color.Teal, Color.FromArgb(0, 64, 64) },
				new Color[] { Color.FromArgb(255, 255, 192), Color.FromArgb(255, 255, 128), Color.Yellow, Color.FromArgb(192, 192, 0), Color.Olive, Color.FromArgb(64, 64, 0) },
				new Color[] { Color.FromArgb(224, 224, 224), Color.Silver, Color.DarkGray, Color.Gray, Color.FromArgb(64, 64, 64), Color.Black }
			};
		}

		/// <summary>
		/// Starts at -1, so the first NextPalette call lands on row 0.
		/// </summary>
		private int paletteIndex;

		
		/// <summary>
		/// Flips each time all eight rows have been used.
		/// </summary>
		private bool darkTone;

		private static Color[][] palettes;

		public PlotGroupPane()
		{
			paletteIndex = - 1;
			Title = PlotStrings.GetString("Label.PlotGroup");
			DocumentCommandSets = "Plot";
		}

		protected override void OnCreateControls(DockContent dockSite)
		{
			this.components = new System.ComponentModel.Container();
			this.plotPanel = new MenuReaders.Lab.Forms.FocusableControl();
			this.plotCanvas = new DorvaTix.Lab.Plots.PlotCanvas();
			this.resizer = new MenuReaders.Lab.Forms.ControlResizer();
			base.OnCreateControls(dockSite);

			this.DocumentPane.SuspendLayout();
			this.plotPanel.SuspendLayout();
			// 
			// DocumentPane
			// 
			this.DocumentPane.AutoScroll = true;
			this.DocumentPane.Controls.Add(this.plotPanel);
			this.DocumentPane.Controls.Add(this.resizer);
			this.DocumentPane.Size = new System.Drawing.Size(656, 405);
			// 
			// plotPanel
			// 
			this.plotPanel.Controls.Add(this.plotCanvas);
			this.plotPanel.Location = new System.Drawing.Point(8, 8);
			this.plotPanel.Size = new System.Drawing.Size(440, 304);
			this.plotPanel.TabIndex = 34;
			this.plotPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.plotPanel_Paint);
			// Handles both resizer drags and direct calls; only a panel-raised event writes the
			// size back into the document.
			this.plotPanel.SizeChanged += new System.EventHandler(this.plotPanel_SizeChanged);
			// 
			// plotCanvas
			// 
			this.plotCanvas.SizeChanged += new System.EventHandler(this.plotCanvas_SizeChanged);
			this.plotCanvas.MouseUp += new System.Windows.Forms.MouseEventHandler(this.plotCanvas_MouseUp);
			this.plotCanvas.MouseMove += new System.Windows.Forms.MouseEventHandler(this.plotCanvas_MouseMove);
			this.plotCanvas.MouseLeave += new System.EventHandler(this.plotCanvas_MouseLeave);
			this.plotCanvas.MouseDown += new System.Windows.Forms.MouseEventHandler(this.plotCanvas_MouseDown);
			// 
			// resizer
			// 
			this.resizer.TabIndex = 35;
			this.resizer.TargetControl = this.plotPanel;
			((System.Windows.Forms.Form)dockSite).ClientSize = new System.Drawing.Size(420, 400);
			// Passing false resumes layout without forcing an immediate layout pass.
			this.DocumentPane.ResumeLayout(false);
			this.plotPanel.ResumeLayout(false);
		}

		/// <summary>
		/// A render still running or waiting would report to the closed window.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			StopDrawing();
			base.OnClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				ClearImage();
				if(components != null)
				{
					components.Dispose();
				}
				if(plotGroup != null)
				{
					plotGroup.Dispose();
				}
			}
			base.Dispose(disposing);
			// Cleared in both paths, so a late canvas resize finds no group and starts no render.
			plotGroup = null;
		}

		protected override void ReadFile()
		{
			// Records whether the group came from an existing file; BuildCode receives it.
			bool between = false;
			if(File.Exists(FileName))
			{
				plotGroup = SurfacePlot.Load(FileName);
				between = true;
			}
			else
			{
				plotGroup = new SurfacePlot();
				plotGroup.InitializeNew();
			}
			// Restores the saved panel size before any code is built or drawn; the canvas is laid
			// out in it even when the size is the panel's own (a new group).
			this.plotPanel.Size = plotGroup.Area.Size;
			// Called with the pane as sender, so the canvas bounds and plot area follow the panel,
			// while Area.Size is not written back and Modified is left as it is.
			plotPanel_SizeChanged(this, EventArgs.Empty);
			BuildCode(between);
			DefineContext(GetContextObjects());
			SendUpdateViews();
		}

		/// <summary>
		/// For each visible, programmable, non-highlighted plot, and for the background, this lists
		/// the code fragment names alongside the interface method each one implements. Declarations
		/// and Initializer have no method, so null. Example: such an XYTPlot with batch drawing
		/// gets seven entries: Declarations, Initializer, XFormula, YFormula, BatchInit, BatchStep
		/// and BatchExit.
		/// </summary>
		protected override void PopulateFragments()
		{
			int n = plotGroup.Plots.Count;
			// One slot longer than Plots, so the background sits last. ArrayList.CopyTo throws
			// InvalidCastException if any entry of Plots is not a Plot2DGeneric.
			Plot2DGeneric[] items = new Plot2DGeneric[n + 1];
			plotGroup.Plots.CopyTo(items);
			items[n] = plotGroup.Background;

			for(int i = 0; i < items.Length; i ++)
			{
				Plot2DGeneric p = items[i];
				if(p.Programmable && p.Visible && !p.IsHighlighted)
				{
					StringCollection names = new StringCollection();
					ArrayList members = new ArrayList();
					names.Add("Declarations");
					members.Add(null);
					names.Add("Initializer");
					members.Add(null);
					// At most one formula branch applies; a plot that matches none keeps only the
					// two base fragments.
					if(p is FXPlot)
					{
						names.Add("Formula");
						members.Add(typeof (IFormulaFunction).GetMethod("f"));
					}
					else if(p is XYTPlot)
					{
						names.Add("XFormula");
						members.Add(typeof (IParametricCurve).GetMethod("X"));
						names.Add("YFormula");
						members.Add(typeof (IParametricCurve).GetMethod("Y"));
					}
					else if(p is PolarPlot)
					{
						names.Add("Formula");
						members.Add(typeof (IPolarFunction).GetMethod("f"));
					}
					else if(p is BackgroundPlot)
					{
						names.Add("Formula");
						members.Add(typeof (IColorMap).GetMethod("f"));
						names.Add("ColorMap");
						members.Add(typeof (IColorMap).GetMethod("MapColor"));
					}
					if(p.BatchDrawing)
					{
						names.Add("BatchInit");
						members.Add(typeof (IBatchCommands).GetMethod("BatchInit"));
						names.Add("BatchStep");
						members.Add(typeof (IBatchCommands).GetMethod("BatchStep"));
						names.Add("BatchExit");
						members.Add(typeof (IBatchCommands).GetMethod("BatchExit"));
					}
					int count = names.Count;
					string[] nameArray = new string[count];
					names.CopyTo(nameArray, 0);
					MemberInfo[] memberArray = new MemberInfo[count];
					members.CopyTo(memberArray);
					AddObject(p, p.Title, nameArray, memberArray);
				}
			}
			// add also the build options
			AddObject(plotGroup.BuildOptions, Workbench.Lab.BuildOptions.DisplayName, new string[] { "UserCode" });
		}

		/// <summary>
		/// The panel size is always taken from the document. While drawing is paused, no redraw
		/// happens. An axis or area edit repaints the panel and refreshes layout and image, a build
		/// option edit redraws nothing, and any other edit only re-renders.
		/// </summary>
		public override void OnPropertyValueChanged()
		{
			this.plotPanel.Size = plotGroup.Area.Size;
			if(! isDrawingPaused)
			{
				Plot2DAxis axis = Selection as Plot2DAxis;
				Plot2DArea area = Selection as Plot2DArea;
				if(axis != null || area != null)
				{
					this.plotPanel.Invalidate();
					Refresh();
				}
				else if(! (Selection is BuildOptions))
				{
					RedrawPlot();
				}
			}
			base.OnPropertyValueChanged();
		}

		public override void Refresh()
		{
			base.Refresh();
			SendUpdateViews();
			// Setting IsDrawingPaused to false re-enables drawing so the StartDrawing call below is not
			// skipped.
			if(isDrawingPaused)
			{
				IsDrawingPaused = false;
			}
			// Repeats ReadFile's layout step, so a zoom or axis change that alters the area size
			// is reflected before the render starts.
			this.plotPanel.Size = plotGroup.Area.Size;
			plotPanel_SizeChanged(this, EventArgs.Empty);
			// false means the render starts at once, without DelayedDraw's pause.
			StartDrawing(false);
		}
		/// <summary>
		/// Like Refresh without the layout step: it updates views, unpauses drawing and starts an
		/// immediate render.
		/// </summary>
		internal void RedrawPlot()
		{
			SendUpdateViews();
			if(isDrawingPaused)
			{
				IsDrawingPaused = false;
			}
			StartDrawing(false);
		}
		private object[] GetContextObjects()
		{
			int n = plotGroup.Plots.Count;
			// The order is the plots, then X axis, Y axis, area and build options, hence n + 4
			// slots.
			object[] objects = new object[n + 4];
			plotGroup.Plots.CopyTo(objects);
			objects[n] = plotGroup.XAxis;
			objects[n + 1] = plotGroup.YAxis;
			objects[n + 2] = plotGroup.Area;
			objects[n + 3] = plotGroup.BuildOptions;
			return objects;
		}

		protected override void Reset()
		{
			// A render that reaches DrawPlot after this finds plotGroup null and builds no new
			// image.
			ClearImage();
			plotGroup = null;
		}

		public override BuildFileWriter Document
		{
			get
			{
				// Null when no document is loaded.
				return plotGroup;
			}
		}

		public PlotTool CurrentTool
		{
			get
			{
				return currentTool;
			}
			set
			{
				if(currentTool != value)
				{
					currentTool = value;
					// Closing happens before the cursor switch, and only when leaving Trace for a
					// different tool.
					if(traceWindow != null && value != PlotTool.Trace)
					{
						traceWindow.CloseDockSite();
					}
					// Tools not listed here keep the cursor they already had.
					PlotTool tool = value;
					switch(tool)
					{
						case PlotTool.Pointer:

							this.plotCanvas.Cursor = Cursors.Default;
							break;

						case PlotTool.Trace:

							this.plotCanvas.Cursor = Cursors.Default;
							if(traceWindow == null)
							{
								traceWindow = new ToolPane();
								traceWindow.CreateDockSite();
								// Created once, as a floating window that hides on close, so later
								// Trace selections only call Show.
								traceWindow.GetDockSite().ShowHint = DockState.Float;
								traceWindow.GetDockSite().HideOnClose = true;
								traceWindow.GetDockSite().Text = PlotStrings.GetString("TraceWindow.Title");
							}
							traceWindow.Show();
							break;

						case PlotTool.MoveSelection:
						case PlotTool.ResizeHorizontal:
						case PlotTool.ResizeVertical:

							this.plotCanvas.Cursor = Cursors.SizeAll;
							break;

						case PlotTool.SelectArea:

							this.plotCanvas.Cursor = Cursors.Cross;
							break;

					}
					if(currentToolChanged != null)
					{
						currentToolChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		protected override void BuildCodeCustom()
		{
			/* this removes any assembly, and is important to make
			 * sure we don't have plots without corresponding code */
			OnLoadCompiledCode(null);
		}

		/// <summary>
		/// A running render is stopped and any image built from the old code discarded first, as
		/// the plots' owners are replaced. The redraw is delayed so several quick triggers cause
		/// only one render.
		/// </summary>
		protected override void OnLoadCompiledCode(Assembly assembly)
		{
			StopDrawing();
			ClearImage();
			if(assembly != null)
			{
				plotGroup.LoadCompiledCode(assembly);
			}
			else
			{
				plotGroup.ClearCompiledCode();
			}
			SendUpdateViews();
			StartDrawing(true);
		}

		/// <summary>
		/// Selection may be one plot or an object array of plots. Copying the array into
		/// Plot2DBase[] throws InvalidCastException if any element is not a plot, and
		/// ArrayList.Remove ignores items not in the list. The render is stopped before the list
		/// changes, and context, redraw and Modified follow for any selection.
		/// </summary>
		public void DeleteSelection()
		{
			ArrayList plots = plotGroup.Plots;
			Plot2DBase p = Selection as Plot2DBase;
			object[] o = Selection as object[];
			Plot2DBase[] selected = null;
			if(o != null)
			{
				selected = new Plot2DBase[o.Length];
				o.CopyTo(selected, 0);
			}
			if(p != null)
			{
				StopDrawing();
				plots.Remove(Selection);
			}
			else if(selected != null)
			{
				StopDrawing();
				for(int i = 0; i < selected.Length; i ++)
				{
					plots.Remove(selected[i]);
				}
			}
			DefineContext(GetContextObjects());
			RedrawPlot();
			Modified = true;
			// The cached build gives each plot the owner of the plot at its place.
			BuildOptions.CacheKey = null;
		}

		/// <summary>
		/// Flags are built from the current selection and the clipboard. SingleFile is always set.
		/// CanDelete needs an editable pane and a plot or an array. CanCopy needs a single plot
		/// that is not a DataPlot, and CanCut also needs edit rights. CanPaste needs edit rights
		/// and clipboard data in the plot format. Example: a locked editor with one non-data plot
		/// selected gives SingleFile | CanCopy.
		/// </summary>
		internal MenuReaders.Lab.Forms.SelectionStatus SelectionStatusMgr
		{
			get
			{
				bool editable = false;
				SelectionStatus p = SelectionStatus.None;
				editable = !EditorLocked;
				Plot2DBase pb = Selection as Plot2DBase;
				object[] o = Selection as object[];
				Plot2DBase[] selected = null;
				if(o != null)
				{
					selected = new Plot2DBase[o.Length];
					o.CopyTo(selected, 0);
				}
				DataPlot d = pb as DataPlot;
				bool hasPlot = (pb != null);

				p |= SelectionStatus.SingleFile; // no multi-file select support, so far

				if(editable)
				{
					if(hasPlot || selected != null)
					{
						p |= SelectionStatus.CanDelete;
					}
				}
				if(hasPlot && d == null)
				{
					p |= SelectionStatus.CanCopy;
					if(editable)
					{
						p |= SelectionStatus.CanCut;
					}
				}
				// clipboard content status
				if(editable)
				{
					IDataObject clipboardData = Clipboard.GetDataObject();
					if(clipboardData.GetDataPresent("DorvaTix.Lab.Plots.Plot"))
					{
						p |= SelectionStatus.CanPaste;
					}
				}
				return p;
			}
		}

		private void DrawPlot()
		{
			// Renders run one at a time, and one stopped before its turn or during it shows nothing:
			// under Mono a stopped render is not aborted. There the UI thread draws, as Mono's drawing
			// library is not safe to use from two threads at once.
			lock(renderLock)
			{
				// A render replaced while it waited for the lock, or before it started, finds
				// drawingThread changed and leaves at once.
				if(drawingThread != Thread.CurrentThread)
				{
					return;
				}
				// Taken before rendering, so the old image stays on the canvas until its
				// replacement is ready.
				Image oldImage = plotCanvas.Image;
				if(plotGroup != null)
				{
					Bitmap image;
					try
					{
						// Under Mono, Invoke blocks this worker until the UI thread returns the
						// bitmap.
						image = Win32Helper.IsRunningOnMono ? (Bitmap)AppHost.MainWindow.Invoke(new Func<Bitmap>(plotGroup.RenderToBitmap)) : plotGroup.RenderToBitmap();
					}
					catch(Exception) when(drawingThread != Thread.CurrentThread)
					{
						return;
					}
					// Superseded after rendering: nobody else holds this bitmap, so it is disposed
					// here.
					if(drawingThread != Thread.CurrentThread)
					{
						image.Dispose();
						return;
					}
					plotCanvas.Image = image;
				}
				if(oldImage != null)
				{
					oldImage.Dispose();
				}
				// Marshals completion back to the UI thread, because control state must not be touched
				// from the worker: through the main window, as this pane has no window yet while an
				// error box of its first build is open.
				AppHost.MainWindow.Invoke(new MethodInvoker(OnDrawingComplete));
				// A render started meanwhile keeps its reference.
				Interlocked.CompareExchange(ref drawingThread, null, Thread.CurrentThread);
			}
		}

		/// <summary>
		/// Runs on the UI thread through the main window's Invoke.
		/// </summary>
		private void OnDrawingComplete() 
		{
			if(canvasLocked)
			{
				this.plotCanvas.Enabled = true;
				canvasLocked = false;
			}
			StatusText = PlotStrings.GetString("Text.DrawingComplete");
		}

		/// <summary>
		/// Only the enhanced metafile and bitmap formats are accepted; any other throws
		/// ArgumentException and leaves the Copying status text in place.
		/// </summary>
		public void CopyToClipboard(string format)
		{
			StatusText = PlotStrings.GetString("Text.Copying");
			if(format == DataFormats.EnhancedMetafile)
			{
				ClipboardHelper.PutEnhMetafile(GetDockSite().Handle, plotGroup.RenderImage(this.plotPanel, true) as Metafile);
			}
			else if(format == DataFormats.Bitmap)
			{
				Image image = plotGroup.RenderImage(this.plotPanel, false);
				DataObject data = new DataObject();
				// Stored as a DIB with autoConvert set, so other formats can be offered from it.
				data.SetData(DataFormats.Dib, true, image);
				Clipboard.SetDataObject(data);
			}
			else
			{
				throw new ArgumentException("format");
			}
			StatusText = PlotStrings.GetString("Text.CopyDone");
		}

		public void CopyPlotToClipboard()
		{
			// DataPlot is excluded, which matches SelectionStatusMgr granting CanCopy only for
			// non-data plots.
			if(Selection is Plot2DBase)
			{
				if(!(Selection is DataPlot))
				{
					// A two-level XML payload: the outer FolderEntry carries the
					// assembly-qualified type name and the inner XML of the plot, so the concrete
					// type can be rebuilt on paste.
					Clipboard.SetDataObject(new DataObject("DorvaTix.Lab.Plots.Plot", ObjectStorage.ToXmlString(new FolderEntry(Selection.GetType().AssemblyQualifiedName, ObjectStorage.ToXmlString(Selection)))));
				}
			}
		}

		/// <summary>
		/// Reverses CopyPlotToClipboard. The outer XML gives the type name, which Type.GetType
		/// resolves, and the inner XML is read as that type. Nothing happens when the clipboard
		/// holds no data in this format.
		/// </summary>
		public void PasteFromClipboard()
		{
			IDataObject data = Clipboard.GetDataObject();
			string xml = data.GetData("DorvaTix.Lab.Plots.Plot") as string;
			if(xml != null)
			{
				FolderEntry wrapper = ObjectStorage.FromXmlString(xml, typeof (FolderEntry)) as FolderEntry;
				Plot2DBase plot = ObjectStorage.FromXmlString(wrapper.Value as string, Type.GetType(wrapper.Name)) as Plot2DBase;
				plot.Title = String.Format(PlotStrings.GetString("Text.CopyOf"), plot.Title);
				AddPlot(plot);
			}
		}

		/// <summary>
		/// Builds a new object of the same type from the selected plot's XML and adds it under a
		/// title built from the CopyOf text; data plots are not duplicated.
		/// </summary>
		public void DuplicatePlot()
		{
			Plot2DBase original;
			Type type;
			string xml;
			Plot2DBase copy;
			original = Selection as Plot2DBase;
			if(original != null)
			{
				if(!(original is DataPlot))
				{
					type = original.GetType();
					xml = ObjectStorage.ToXmlString(original);
					copy = ObjectStorage.FromXmlString(xml, type) as Plot2DBase;
					copy.Title = String.Format(PlotStrings.GetString("Text.CopyOf"), original.Title);
					AddPlot(copy);
				}
			}
		}

		private void DrawTracePoint(int index, float x, float y, Graphics gph, Plot2DBase p, string pointTag)
		{
			// Data point to item point to canvas pixel to screen; the offset centres an 8×8 frame.
			// Example: screen point (100, 50) gives the frame (96, 46, 8, 8).
			PointF itemPoint = plotGroup.ToItemPoint(new PointF(x, y), p);
			Point screenPoint = this.plotCanvas.PointToScreen(Point.Round(itemPoint));
			screenPoint.Offset(- 4, - 4);
			Rectangle frame = new Rectangle(screenPoint, new Size(8, 8));
			ControlPaint.DrawReversibleFrame(frame, Color.Transparent, FrameStyle.Thick);
			// Kept so ClearTraceFrames can erase it by drawing it again; index must be below
			// traceFrames.Length.
			traceFrames[index] = frame;
			if(gph != null)
			{
				// Each point's text goes on row index of the trace window, one font height per
				// row.
				gph.DrawString(string.Format("{0}: {1}, {2}", pointTag, x, y), traceWindow.GetDockSite().Font, SystemBrushes.ControlText, 0f, traceWindow.GetDockSite().Font.Height * index);
			}
		}

		private void plotCanvas_MouseLeave(object sender, EventArgs e)
		{
			switch(currentTool)
			{
			case PlotTool.MoveSelection:
			case PlotTool.ResizeHorizontal:
			case PlotTool.ResizeVertical:
				// The selection frame is erased only when no render is running.
				if(drawingThread == null)
				{
					ClearSelectionFrame();
				}
				break;
			case PlotTool.Trace:
				ClearTraceFrames();
				break;
			case PlotTool.Pointer:
				break;
			}
			// The hint text is cleared for every tool.
			HintText = null;
		}

		private void ClearSelectionFrame()
		{
			// Drawing the same reversible frame again erases it, so this must follow the draw that
			// set selectionFrame.
			ControlPaint.DrawReversibleFrame(selectionFrame, Color.Transparent, FrameStyle.Thick);
			selectionFrame = Rectangle.Empty;
		}

		private void ClearTraceFrames()
		{
			if(traceFrames != null)
			{
				for(int i = 0; i < traceFrames.Length; i ++)
				{
					// Empty entries are skipped, so each frame is erased once and not drawn back.
					if(traceFrames[i] != Rectangle.Empty)
					{
						ControlPaint.DrawReversibleFrame(traceFrames[i], Color.Transparent, FrameStyle.Thick);
						traceFrames[i] = Rectangle.Empty;
					}
				}
			}
		}

		private void plotCanvas_MouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				PlotTool tool = currentTool;
				switch(tool)
				{
					case PlotTool.SelectArea:

						// The frame's screen corners go through the canvas client coordinates and
						// then into data space. ZoomTo gets the data point of the frame's
						// bottom-right corner first and its top-left corner second.
						PointF rectTopLeft = plotGroup.ScreenToData(this.plotCanvas.PointToClient(new Point(selectionFrame.Right, selectionFrame.Bottom)));
						PointF rectBottomRight = plotGroup.ScreenToData(this.plotCanvas.PointToClient(new Point(selectionFrame.Left, selectionFrame.Top)));
						plotGroup.ZoomTo(rectTopLeft.X, rectTopLeft.Y, rectBottomRight.X, rectBottomRight.Y, true);
						ClearSelectionFrame();
						if(regionSelected != null)
						{
							regionSelected(this, EventArgs.Empty);
						}
						// Re-renders at the new zoom.
						Refresh();
						Modified = true;
						break;
					default:

						break;

				}
			}
		}

		/// <summary>
		/// Any render is stopped before the plot list changes; a null plot throws
		/// ArgumentNullException.
		/// </summary>
		public void AddPlot(Plot2DBase plot)
		{
			if(plot != null)
			{
				StopDrawing();
				plotGroup.AddPlot(plot);
				if(!addingBatch)
				{
					DefineContext(GetContextObjects());
					SetSelection(plot);
					if(!isDrawingPaused)
					{
						RedrawPlot();
					}
					Modified = true;
				}
			}
			else
			{
				throw new ArgumentNullException("plot");
			}
		}

		public void SetBatchMode(bool value)
		{
			if(value)
			{
				addingBatch = true;
			}
			else
			{
				DefineContext(GetContextObjects());
				// Selects the first plot in the group, not the last one added; an empty Plots list
				// makes this index throw.
				SetSelection(plotGroup.Plots[0]);
				if(!isDrawingPaused)
				{
					RedrawPlot();
				}
				Modified = true;
				addingBatch = false;
			}
		}

		internal void StopDrawing()
		{
			if(drawingThread != null)
			{
				// Under Mono an abort can land in the runtime's own bookkeeping and end the program.
				if(!Win32Helper.IsRunningOnMono)
				{
					drawingThread.Abort();
				}
				// Clearing the field is what makes a Mono render, which was not aborted, discard
				// its result in DrawPlot.
				drawingThread = null;
				// The stopped status is shown only when a render was actually running.
				StatusText = PlotStrings.GetString("Text.DrawingStopped");
			}
		}

		public bool IsDrawingPaused
		{
			get
			{
				return isDrawingPaused;
			}
			set
			{
				// The event fires only on a change, but setting true always stops any running
				// render.
				if(value != isDrawingPaused)
				{
					isDrawingPaused = value;
					if(isDrawingPausedChanged != null)
					{
						isDrawingPausedChanged(this, EventArgs.Empty);
					}
				}
				if(isDrawingPaused)
				{
					StopDrawing();
				}
			}
		}

		private void StartDrawing(bool delay)
		{
			// Stopping comes first, so at most one render thread is ever current; while paused,
			// nothing new starts.
			StopDrawing();
			if(!isDrawingPaused)
			{
				StatusText = PlotStrings.GetString("Text.DrawingProgress");
				if(delay)
				{
					drawingThread = new Thread(new ThreadStart(DelayedDraw));
				}
				else
				{
					drawingThread = new Thread(new ThreadStart(DrawPlot));
				}
				// As a background thread it does not keep the process alive.
				drawingThread.IsBackground = true;
				drawingThread.Priority = ThreadPriority.AboveNormal;
				drawingThread.Start();
			}
		}

		/// <summary>
		/// Example: three triggers within 300 ms each replace the thread before it wakes. Only the
		/// last one draws; on Mono the earlier ones wake, find drawingThread changed and return. An
		/// abort during the sleep is caught here.
		/// </summary>
		private void DelayedDraw()
		{
			try
			{
				Thread.Sleep(300);
				DrawPlot();
			}
			catch(ThreadAbortException)
			{
				// just ignore this exception
			}
		}

		private void ClearImage()
		{
			// The canvas is detached before disposal, so it never shows a disposed image.
			Image oldImage = plotCanvas.Image;
			plotCanvas.Image = null;
			if(oldImage != null)
			{
				oldImage.Dispose();
			}
		}

		public SurfacePlot PlotGroup
		{
			get
			{
				return plotGroup;
			}
		}

		public int SelectPrevious()
		{
			return Step(- 1);
		}

		public int SelectNext()
		{
			return Step(1);
		}

		/// <summary>
		/// The canvas is disabled during StepZoom and the refresh, then restored to its previous
		/// state; StepZoom's result is returned unchanged.
		/// </summary>
		private int Step(int direction)
		{
			bool wasEnabled = this.plotCanvas.Enabled;
			this.plotCanvas.Enabled = false;
			int result = plotGroup.StepZoom(direction);
			Refresh();
			this.plotCanvas.Enabled = wasEnabled;
			return result;
		}

		public void ApplyAxes(bool isNew, string xTitle, double xMin, double xMax, string yTitle, double yMin, double yMax)
		{
			Plot2DAxis xp = PlotGroup.XAxis;
			xp.SetTitle(xTitle);
			// The doubles are narrowed to float on assignment.
			xp.Minimum = (float) xMin;
			xp.Maximum = (float) xMax;
			Plot2DAxis yp = PlotGroup.YAxis;
			yp.SetTitle(yTitle);
			yp.Minimum = (float) yMin;
			yp.Maximum = (float) yMax;
			if(isNew)
			{
				// Axes set on a new document are not counted as a user edit.
				Modified = false;
			}
			Show();
			Refresh();
		}

		private void plotCanvas_SizeChanged(object sender, EventArgs e)
		{
			if(plotGroup != null)
			{
				ClearImage();
				StartDrawing(true);
			}
		}

		private void plotPanel_Paint(object sender, PaintEventArgs e)
		{
			// The panel paints the group title; the canvas shows the rendered image.
			plotGroup.DrawTitle(e.Graphics);
		}

		private void plotPanel_SizeChanged(object sender, EventArgs e)
		{
			Rectangle bounds;
			if(plotGroup != null)
			{
				// The area computes the canvas bounds inside the panel's client area, and the same
				// bounds become the group's plot area.
				bounds = plotGroup.Area.GetInnerBounds(this.plotPanel.ClientRectangle);
				this.plotCanvas.SetBounds(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
				plotGroup.SetPlotArea(bounds);
			}
			if(sender == this.plotPanel)
			{
				plotGroup.Area.Size = this.plotPanel.Size;
				Modified = true;
			}
			Color backColor = plotGroup.Area.BackColor;
			// A transparent area shows the system window colour.
			if(backColor == Color.Transparent)
			{
				backColor = SystemColors.Window;
			}
			this.plotPanel.BackColor = backColor;
		}

		/// <summary>
		/// Each call moves to the next row. Example: the first call gives row 0, shade 2; the ninth
		/// call wraps to row 0 with darkTone set and gives shade 3. CurrentPalette advances the
		/// same sequence.
		/// </summary>
		public Color CurrentColor()
		{
			NextPalette();
			return palettes[paletteIndex][darkTone ? 3 : 2];
		}

		public Color[] CurrentPalette()
		{
			NextPalette();
			return palettes[paletteIndex];
		}

		private void NextPalette()
		{
			paletteIndex ++;
			if(paletteIndex == 8)
			{
				paletteIndex = 0;
				darkTone = ! darkTone;
			}
		}

		public void ShowProperties()
		{
			// The group's options are wrapped with a dialog title and shown in the Properties tool
			// window.
			SetSelection(new ComboItemWrapper(PlotStrings.GetString("DrawingSetupDlg.Title"), plotGroup.Options));
			AppHost.OpenToolWindow("Properties");
		}

	}
}
