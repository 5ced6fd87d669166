/*
 * Checks the plotting layer: SurfacePlot charts rendered to bitmaps and read pixel by pixel,
 * formula plots whose code the chart compiles, the zoom history, and PlotGroupPane documents
 * through build, save, reopen and close. Pixel checks go through Chart, whose fixed 100 x 80 area
 * lets a point's pixel be worked out by hand: x maps linearly from x0..x1 onto columns 0..100, and
 * y from y1..y0 onto rows 0..80, rows growing downward. Pane tests call TestHost.Ensure, use temp
 * .plt files with unique names, and clear Modified before CloseDockSite where a question on close
 * would otherwise stop them.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Lab.PowerSystems;
using DocumentEditing;
using DorvaTix.Lab.Plots;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;
using Xunit;

namespace Relayer.Tests
{
	public class PlotTests
	{
		/// <summary>
		/// Sample records are read from data/comtrade under the output folder.
		/// </summary>
		static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade");

		public PlotTests()
		{
			// xUnit creates a new instance per test, so each test gets this culture.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us", false);
		}

		/// <summary>A chart whose 100 x 80 pixel plot area shows x0..x1, y0..y1.</summary>
		static SurfacePlot Chart(float x0, float x1, float y0, float y1)
		{
			SurfacePlot chart = new SurfacePlot();
			chart.SetPlotArea(new Rectangle(0, 0, 100, 80));
			// The false argument leaves the zoom history empty. Example: Chart(0, 5000, -1, 3)
			// puts (1000, 2) at column 1000 / 5000 * 100 = 20 and row (3 - 2) / 4 * 80 = 20.
			chart.ZoomTo(x0, y0, x1, y1, false);
			return chart;
		}

		static bool IsRed(Color c)
		{
			// Loose bounds accept near-red shades as well as pure red.
			return c.R > 200 && c.G < 80 && c.B < 80;
		}

		[Fact]
		public void DataPlotOfSeriesDrawsItsSamplesAgainstTheReference()
		{
			ProfileLoader record = new ProfileLoader(new CfgFile(Path.Combine(DataDir, "rec_ascii.cfg")));
			// Time 0, 1000, 2000 µs; IA 1, 2, -0.5 A.
			DataPlot plot = new DataPlot();
			plot.SetData(record.Time, record.GetValues(0), DataSortMode.SortedX);
			plot.LineColor = Color.Red;
			SurfacePlot chart = Chart(0, 5000, -1, 3);
			chart.AddPlot(plot);
			using(Bitmap bmp = chart.RenderToBitmap())
			{
				// (0, 1) -> (0, 40), (1000, 2) -> (20, 20), (2000, -0.5) -> (40, 70).
				Assert.True(IsRed(bmp.GetPixel(10, 30)));
				Assert.True(IsRed(bmp.GetPixel(30, 45)));
				Assert.False(IsRed(bmp.GetPixel(10, 60)));
			}
		}

		[Fact]
		public void NaNSampleIsSkippedAndItsNeighboursJoined()
		{
			DataPlot plot = new DataPlot();
			// The middle sample is NaN, so the line has to join the first and last samples
			// directly.
			plot.SetData(new float[] { 0, 1, 2 }, new float[] { 0, float.NaN, 2 }, DataSortMode.SortedX);
			plot.LineColor = Color.Red;
			SurfacePlot chart = Chart(0, 2, 0, 2);
			chart.AddPlot(plot);
			using(Bitmap bmp = chart.RenderToBitmap())
			{
				// (0, 0) -> (0, 80) and (2, 2) -> (100, 0): the diagonal passes (50, 40).
				Assert.True(IsRed(bmp.GetPixel(50, 40)));
			}
		}

		[Fact]
		public void CurveRunsFromItsFirstDefinedPointToItsLastValueOnly()
		{
			// The circle around (3, 4) with radius 5 for t = 0 and 1: (8, 4) and (5.70, 8.21).
			XYTPlot xyt = new XYTPlot();
			// With 6 + 8j the circle here is centred at (3, 4), half the impedance, with radius 5,
			// half its magnitude 10.
			xyt.SetFunctionOwner(new ImpedanceCircle(MathNet.Numerics.Complex.FromRealImaginary(6, 8)));
			xyt.TFirst = 0;
			xyt.TLast = 1;
			// TFirst 0, TLast 1 and step 1 give exactly the two points t = 0 and t = 1.
			xyt.TStep = 1;
			xyt.LineColor = Color.Red;
			// No point markers, so only the line segments turn pixels red.
			xyt.PointCharacter = '\0';
			// A series whose first sample is undefined: its line starts at (1, 0).
			DataPlot data = new DataPlot();
			data.SetData(new float[] { 0, 1, 2 }, new float[] { float.NaN, 0, 2 }, DataSortMode.SortedX);
			data.LineColor = Color.Red;
			SurfacePlot chart = Chart(0, 10, 0, 10);
			chart.AddPlot(xyt);
			chart.AddPlot(data);
			using(Bitmap bmp = chart.RenderToBitmap())
			{
				// (8, 4) -> (80, 48), (5.70, 8.21) -> (57, 14): the segment passes (68, 31).
				Assert.True(Enumerable.Range(29, 5).Any(y => IsRed(bmp.GetPixel(68, y))));
				// No segment leads on to t = 2, (0.92, 8.55) -> (9, 12), nor from the undefined
				// sample at x = 0 to (1, 0) -> (10, 80).
				Assert.False(Enumerable.Range(0, 8).Any(x => Enumerable.Range(0, 80).Any(y => IsRed(bmp.GetPixel(x, y)))));
				// This box covers the path a segment from (57, 14) on to (9, 12) would take.
				Assert.False(Enumerable.Range(15, 40).Any(x => Enumerable.Range(0, 25).Any(y => IsRed(bmp.GetPixel(x, y)))));
			}
		}

		[Fact]
		public void ValueBetweenFirstAndLastOfADownwardStepIsInRange()
		{
			FXPlot fx = new FXPlot();
			fx.XFirst = 10;
			fx.XLast = 0;
			fx.XStep = -1;
			// With a downward step the range runs from 10 down to 0: 5 is inside, 11 and -1 are
			// outside.
			Assert.True(fx.IsValueInRange(5));
			Assert.False(fx.IsValueInRange(11));
			Assert.False(fx.IsValueInRange(-1));
		}

		[Fact]
		public void TraceOverASeriesWhoseFirstSampleIsUndefinedMarksNoPoint()
		{
			TestHost.Ensure();
			PlotGroupPane pane = new PlotGroupPane();
			pane.OpenFile("#X", true);
			DataPlot data = new DataPlot();
			data.SetData(new float[] { 0, 1, 2 }, new float[] { float.NaN, 1, 2 }, DataSortMode.SortedX);
			pane.AddPlot(data);
			// Tracing is active, so TracePlots marks a point on each plot under the pointer.
			pane.CurrentTool = PlotTool.Trace;
			// The pointer at the left edge, x = -5, below the first sample.
			typeof(PlotGroupPane).GetMethod("TracePlots", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pane, new object[] { 0 });
			// One frame per plot; an empty frame means no point was marked for that plot.
			Rectangle[] frames = (Rectangle[])typeof(PlotGroupPane).GetField("traceFrames", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane);
			Assert.All(frames, f => Assert.Equal(Rectangle.Empty, f));
			// Back to the pointer tool and unmodified before closing, so the close asks nothing.
			pane.CurrentTool = PlotTool.Pointer;
			pane.Modified = false;
			pane.CloseDockSite();
		}

		[Fact]
		public void StepZoomBeforeAnyRecordedZoomKeepsTheRange()
		{
			SurfacePlot chart = Chart(-5, 5, -5, 5);
			// With no recorded zoom both directions return -1 and leave the axes at -5..5.
			Assert.Equal(-1, chart.StepZoom(-1));
			Assert.Equal(-1, chart.StepZoom(1));
			Assert.Equal(-5, chart.XAxis.Minimum);
			Assert.Equal(5, chart.YAxis.Maximum);
		}

		[Fact]
		public void GlyphPickedWhileTheSizeBoxIsEmptyKeepsThePreviewSize()
		{
			TestHost.Ensure();
			FXPlot fx = new FXPlot();
			using(GlyphSelectorForm form = new GlyphSelectorForm(fx))
			{
				form.Show();
				Application.DoEvents();
				Func<string, object> field = name => typeof(GlyphSelectorForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				RichTextBox box = (RichTextBox)field("textBox");
				Label label = (Label)field("label");
				((ComboBox)field("fontSize")).Text = "";
				box.Focus();
				Application.DoEvents();
				Assert.True(box.Focused);
				// A click on "x", the second symbol, selects it.
				Point at = box.GetPositionFromCharIndex(2);
				// The click point sits 2 pixels inside the character, so it hits that symbol and
				// not its neighbour.
				MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, at.X + 2, at.Y + 2, 0);
				MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
				MethodInfo up = typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
				// Down and up are raised directly, the pair the form treats as a click.
				down.Invoke(box, new object[] { click });
				up.Invoke(box, new object[] { click });
				Assert.Equal("x", label.Text);
				// The label shows the symbol in the plot's draw font size although the size box is
				// empty.
				Assert.Equal(fx.DrawFont.Size, label.Font.Size);
				// A pasted symbol is added to the user's symbols and picked the same way.
				Clipboard.SetText("Q");
				// The symbol count before pasting, to check that exactly one symbol is added.
				int count = PlotSettings.UserSettings.Symbols.Length;
				// The exception is recorded rather than thrown, so the pasted symbol is removed
				// before any assertion can fail.
				Exception error = Record.Exception(() => typeof(GlyphSelectorForm).GetMethod("paste_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty }));
				Assert.Equal(count + 1, PlotSettings.UserSettings.Symbols.Length);
				// Removes the pasted symbol again so the user's settings end as they began.
				PlotSettings.UserSettings.RemoveSymbolAt(count);
				Assert.Null(error);
				Assert.Equal("Q", label.Text);
				Assert.Equal(fx.DrawFont.Size, label.Font.Size);
				Assert.True(box.ReadOnly);
				form.Close();
			}
		}

		[Fact]
		public void FxFormulaIsCompiledAndKeepsItsParametersOverARebuild()
		{
			SurfacePlot chart = new SurfacePlot();
			FXPlot fx = new FXPlot();
			fx.Declarations = "public double A { get; set; }";
			fx.Initializer = "A = 2;";
			fx.Formula = "return A * Math.Sin(x);";
			chart.AddPlot(fx);
			// Clearing the compiled code makes the chart build its plots again, as BuildSucceeded
			// then shows.
			chart.ClearCompiledCode();
			Assert.True(chart.BuildOptions.BuildSucceeded);
			// The initializer sets A to 2, so A * sin(pi / 2) gives 2, checked to six decimals.
			Assert.Equal(2, fx.FxFunctionOwner.f(Math.PI / 2), 6);
			// A value set on the compiled owner survives the next build.
			fx.Parameters.GetType().GetProperty("A").SetValue(fx.Parameters, 3.0, null);
			// After a rebuild, the value 3 set on the compiled parameters replaces the
			// initializer's 2.
			chart.ClearCompiledCode();
			Assert.Equal(3, fx.FxFunctionOwner.f(Math.PI / 2), 6);
		}

		[Fact]
		public void BrokenFormulaLeavesThePlotWithoutOwner()
		{
			SurfacePlot chart = Chart(-5, 5, -5, 5);
			XYTPlot xyt = new XYTPlot();
			xyt.XFormula = "return Math.Cos(t);";
			// YFormula uses y, which the build rejects, so the plot gets no function owner.
			xyt.YFormula = "return y;";
			chart.AddPlot(xyt);
			chart.ClearCompiledCode();
			Assert.False(chart.BuildOptions.BuildSucceeded);
			Assert.NotEmpty(chart.BuildOptions.Errors);
			Assert.Null(xyt.ParamFunctionOwner);
			// Rendering a chart with a failed build still completes without throwing.
			using(Bitmap bmp = chart.RenderToBitmap()) { }
		}

		[Fact]
		public void ImpedanceCircleIsTheCurveOfAnXytPlot()
		{
			XYTPlot xyt = new XYTPlot();
			xyt.SetFunctionOwner(new ImpedanceCircle(MathNet.Numerics.Complex.FromRealImaginary(6, 8)));
			// Radius 5 around (3, 4): t = 0 gives (8, 4), t = pi/2 gives (3, 9).
			Assert.Equal(8, xyt.ParamFunctionOwner.X(0), 5);
			Assert.Equal(9, xyt.ParamFunctionOwner.Y(Math.PI / 2), 5);
		}

		[Fact]
		public void ZoomHistoryStepsBackAndANewZoomDropsTheRedoEntries()
		{
			SurfacePlot chart = Chart(-5, 5, -5, 5);
			chart.ZoomTo(0, 0, 4, 4, true);
			chart.ZoomTo(1, 1, 2, 2, true);
			// Two recorded zooms give three entries: the starting -5..5 and both zooms, with the
			// index on the last.
			Assert.Equal(2, chart.ZoomIndex);
			Assert.Equal(3, chart.ZoomSteps);
			// Back one step to index 1, the 0..4 zoom.
			Assert.Equal(1, chart.StepZoom(-1));
			Assert.Equal(4, chart.XAxis.Maximum);
			// A step past the start stops at index 0, the original -5..5 range.
			Assert.Equal(0, chart.StepZoom(-5));
			Assert.Equal(-5, chart.XAxis.Minimum);
			chart.StepZoom(1);
			// From index 1, a new zoom drops the old third entry and takes its place, so the count
			// stays 3.
			chart.ZoomTo(3, 3, 4, 4, true);
			Assert.Equal(3, chart.ZoomSteps);
			Assert.Equal(2, chart.ZoomIndex);
		}

		[Fact]
		public void PolarPlotOfANewGroupBuildsAndDrawsItsCurve()
		{
			SurfacePlot group = new SurfacePlot();
			// A new group comes with its default plots, among them one hidden PolarPlot.
			group.InitializeNew();
			group.SetPlotArea(new Rectangle(0, 0, 100, 80));
			group.ZoomTo(-3, -3, 3, 3, false);
			PolarPlot polar = group.Plots.OfType<PolarPlot>().Single();
			Assert.False(polar.Visible);
			polar.Visible = true;
			// r is always 2, so the curve is a circle of radius 2 round the origin.
			polar.Formula = "return 2;";
			polar.LineColor = Color.Red;
			polar.PointCharacter = '\0';
			group.ClearCompiledCode();
			Assert.True(group.BuildOptions.BuildSucceeded);
			using(Bitmap bmp = group.RenderToBitmap())
			{
				// The circle r = 2: (0, 2) -> (50, 13), (-2, 0) -> (17, 40); its centre stays clear.
				Assert.True(IsRed(bmp.GetPixel(50, 13)));
				// x = -2 maps to column 100 / 6, about 16.7, so either neighbouring pixel may be
				// drawn.
				Assert.True(IsRed(bmp.GetPixel(16, 40)) || IsRed(bmp.GetPixel(17, 40)));
				// The centre (0, 0) maps to (50, 40), which no part of the circle crosses.
				Assert.False(IsRed(bmp.GetPixel(50, 40)));
			}
		}

		[Fact]
		public void FormulaGroupSavedAndReopenedKeepsItsFormulasAndParameters()
		{
			TestHost.Ensure();
			PlotGroupPane pane = new PlotGroupPane();
			pane.OpenFile("#X", true);
			// The new unnamed group can be saved.
			Assert.True(pane.CanSave);
			PolarPlot polar = pane.PlotGroup.Plots.OfType<PolarPlot>().Single();
			polar.Visible = true;
			polar.Declarations = "public double A { get; set; }";
			polar.Initializer = "A = 1;";
			polar.Formula = "return A * t;";
			pane.PlotGroup.XAxis.Minimum = -7;
			pane.BuildCode();
			// A is set to 3 after the build, so the saved group has to keep this value rather than
			// the initializer's 1.
			polar.Parameters.GetType().GetProperty("A").SetValue(polar.Parameters, 3.0, null);
			string file = Path.Combine(Path.GetTempPath(), "relayer-" + Guid.NewGuid().ToString("N") + ".plt");
			pane.Document.SaveToFile(file);
			pane.CloseDockSite();

			PlotGroupPane reopened = (PlotGroupPane)AppHost.OpenFile(file);
			PolarPlot p = reopened.PlotGroup.Plots.OfType<PolarPlot>().Single();
			// Only the polar plot was switched on; the other two default plots stay hidden.
			Assert.Equal(new[] { false, false, true }, reopened.PlotGroup.Plots.Cast<Plot2DBase>().Select(x => x.Visible));
			Assert.Equal("return A * t;", p.Formula);
			Assert.Equal(-7, reopened.PlotGroup.XAxis.Minimum);
			// f(2) = A * 2 = 6 shows A came back as 3.
			Assert.Equal(6, ((IPolarFunction)p.Parameters).f(2), 6);
			// The reopened group is drawn in its whole area, and Drawing Setup shows its options.
			Assert.Equal(reopened.PlotGroup.Area.GetInnerBounds(new Rectangle(Point.Empty, reopened.PlotGroup.Area.Size)).Size, reopened.GetCanvas().Size);
			reopened.ShowProperties();
			// Drawing Setup selects the group's options, wrapped for the property view.
			Assert.Same(reopened.PlotGroup.Options, ((ComboItemWrapper)reopened.Selection).Value);
			reopened.CloseDockSite();
			File.Delete(file);
		}

		[Fact]
		public void GroupWhoseFormulaFailsToBuildIsDrawnWhileItsErrorBoxIsOpen()
		{
			TestHost.Ensure();
			// The Error List, which the program loads at its start, tells a failed build in a box.
			AppHost.OpenToolWindow("ErrorList");
			PlotGroupPane pane = new PlotGroupPane();
			pane.OpenFile("#X", true);
			PolarPlot polar = pane.PlotGroup.Plots.OfType<PolarPlot>().Single();
			polar.Visible = true;
			polar.Formula = "return t +;";
			// Dismisses the error box the failed build shows.
			using(TestHost.CloseModals())
			{
				pane.BuildCode();
			}
			string file = Path.Combine(Path.GetTempPath(), "relayer-" + Guid.NewGuid().ToString("N") + ".plt");
			// Its last build failed, so the saved group is built again on opening, not loaded from
			// the cache of the build before.
			pane.Document.SaveToFile(file);
			pane.CloseDockSite();

			// The error box of the build is answered after a second, when the delayed draw has run.
			PlotGroupPane reopened;
			// The box is answered after 1000 ms, and exactly one box must have been shown by then.
			using(TestHost.ModalCloser closer = TestHost.CloseModals(DialogResult.OK, 1000))
			{
				reopened = (PlotGroupPane)AppHost.OpenFile(file);
				Assert.Equal(1, closer.Closed);
			}
			// Waits up to 500 ms for the delayed draw to put an image on the canvas.
			TestHost.WaitUntil(() => reopened.GetCanvas().Image != null, 500);
			Assert.NotNull(reopened.GetCanvas().Image);
			reopened.Modified = false;
			reopened.CloseDockSite();
			File.Delete(file);
		}

		[Fact]
		public void FormulaEditedAfterItsBuildAndSavedIsBuiltAgainOnOpening()
		{
			TestHost.Ensure();
			string file = Path.Combine(Path.GetTempPath(), "relayer-" + Guid.NewGuid().ToString("N") + ".plt");
			PlotGroupPane pane = new PlotGroupPane();
			// The pane is opened under a path with no file yet, so its later saves go there.
			pane.OpenFile(file);
			PolarPlot polar = pane.PlotGroup.Plots.OfType<PolarPlot>().Single();
			polar.Visible = true;
			polar.Formula = "return 1 + Math.Cos(t);";
			pane.BuildCode();
			pane.Document.SaveToFile(file);
			// The formula is edited in its fragment and the group saved without a build.
			Assert.True(pane.SelectFragment("Formula"));
			// The new formula is written through the fragment text only, with no build after it.
			pane.TextControl.Text = "return 2;";
			pane.Save(false);
			pane.CloseDockSite();

			PlotGroupPane reopened = (PlotGroupPane)AppHost.OpenFile(file);
			// The rebuilt formula gives 2 at pi; the first formula 1 + cos(pi) would give 0.
			Assert.Equal(2, ((IPolarFunction)reopened.PlotGroup.Plots.OfType<PolarPlot>().Single().Parameters).f(Math.PI), 6);
			reopened.CloseDockSite();
			File.Delete(file);
		}

		[Fact]
		public void PlotDeletedAfterTheBuildAndSavedIsBuiltAgainOnOpening()
		{
			TestHost.Ensure();
			string file = Path.Combine(Path.GetTempPath(), "relayer-" + Guid.NewGuid().ToString("N") + ".plt");
			PlotGroupPane pane = new PlotGroupPane();
			pane.OpenFile(file);
			foreach(Plot2DBase plot in pane.PlotGroup.Plots)
				plot.Visible = true;
			pane.PlotGroup.Plots.OfType<PolarPlot>().Single().Formula = "return 3;";
			pane.BuildCode();
			pane.Document.SaveToFile(file);
			pane.SetSelection(pane.PlotGroup.Plots[0]);
			// The first plot, f(x) in the default order, is deleted after the build and before the
			// save.
			pane.DeleteSelection();
			pane.Save(false);
			pane.CloseDockSite();

			PlotGroupPane reopened = (PlotGroupPane)AppHost.OpenFile(file);
			// The parametric plot still gets a curve owner after the rebuild.
			Assert.IsAssignableFrom<IParametricCurve>(reopened.PlotGroup.Plots.OfType<XYTPlot>().Single().Parameters);
			// The polar formula return 3 survives the rebuild, giving 3 at t = 0.
			Assert.Equal(3, ((IPolarFunction)reopened.PlotGroup.Plots.OfType<PolarPlot>().Single().Parameters).f(0), 6);
			reopened.CloseDockSite();
			File.Delete(file);
		}

		[Fact]
		public void SavingAGroupWithSeriesPlotsIsRefusedWithAMessageAndTheGroupStaysOpenUnderItsName()
		{
			TestHost.Ensure();
			string file = Path.Combine(Path.GetTempPath(), "relayer-" + Guid.NewGuid().ToString("N") + ".plt");
			PlotGroupPane pane = new PlotGroupPane();
			pane.OpenFile(file);
			// The file is written once before the series plot is added, so its content can be
			// compared later.
			pane.Document.SaveToFile(file);
			DataPlot data = new DataPlot();
			data.SetData(new float[] { 0, 1 }, new float[] { 0, 1 }, DataSortMode.SortedX);
			pane.AddPlot(data);
			string saved = File.ReadAllText(file);
			// Closing asks to save (Yes); the refusal is shown and the closing stops.
			using(TestHost.ModalCloser closer = TestHost.CloseModals(DialogResult.Yes))
			{
				pane.CloseDockSite();
				// Two boxes: the save question, answered Yes, and the refusal message.
				Assert.Equal(2, closer.Closed);
			}
			Assert.True(pane.Modified);
			Assert.NotNull(pane.PlotGroup);
			// The refused save leaves the file on disk unchanged.
			Assert.Equal(saved, File.ReadAllText(file));
			// Save As under another name is refused too and leaves the group under its own name.
			string other = Path.Combine(Path.GetTempPath(), "relayer-" + Guid.NewGuid().ToString("N") + ".plt");
			// Answers the save dialog with the other path.
			using(QuickAnalyzerTests.AnswerSaveDialog(other))
			{
				Assert.Throws<NotSupportedException>(() => pane.Save(true));
			}
			Assert.False(File.Exists(other));
			Assert.Equal(file, pane.FileName);
			// The dock caption keeps the original name with its modified mark.
			Assert.Equal(Path.GetFileName(file) + "*", pane.GetDockSite().Text);
			pane.Modified = false;
			pane.CloseDockSite();
			File.Delete(file);
		}

		[Fact]
		public void DrawingSetupSmoothingAntiAliasesTheCurves()
		{
			DataPlot plot = new DataPlot();
			plot.SetData(new float[] { 0, 2 }, new float[] { 0, 1 }, DataSortMode.SortedX);
			plot.LineColor = Color.Red;
			SurfacePlot chart = Chart(0, 2, 0, 2);
			chart.AddPlot(plot);
			Func<bool> blended = () =>
			{
				using(Bitmap bmp = chart.RenderToBitmap())
				{
					// The line crosses column 25 at row 70; smoothing blends its edge with the white.
					return Enumerable.Range(60, 20).Select(y => bmp.GetPixel(25, y)).Any(c => c.R == 255 && c.G > 0 && c.G < 255);
				}
			};
			// Without smoothing no blended pixel appears.
			Assert.False(blended());
			chart.Options.Smoothing = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Assert.True(blended());
		}

		[Fact]
		public void RendersStoppedByNewOnesLeaveTheProgramRunningAndTheLastOneShown()
		{
			TestHost.Ensure();
			PlotGroupPane pane = new PlotGroupPane();
			pane.OpenFile("#X", true);
			PolarPlot polar = pane.PlotGroup.Plots.OfType<PolarPlot>().Single();
			polar.Visible = true;
			polar.Formula = "return 2;";
			pane.BuildCode();
			// Each refresh stops the render still running and starts another.
			for(int i = 0; i < 1000; i++)
			{
				// Each pass starts a new render that stops the one before; DoEvents lets the pane
				// handle that switch.
				pane.Refresh();
				Application.DoEvents();
			}
			// Polls up to 500 ms until the last render reports it is complete.
			TestHost.WaitUntil(() => pane.StatusText == "Drawing complete.", 500);
			Assert.Equal("Drawing complete.", pane.StatusText);
			// The image shown comes from the last render, sized to the current canvas.
			Assert.Equal(pane.GetCanvas().Size, pane.GetCanvas().Image.Size);
			pane.Modified = false;
			pane.CloseDockSite();
		}

		[Fact]
		public void PlotManagerListsThePlotsOfTheActivatedGroupAndFollowsThem()
		{
			TestHost.Ensure();
			PlotGroupPane pane = new PlotGroupPane();
			pane.OpenFile("#X", true);
			DataPlot data = new DataPlot();
			data.Title = "IA";
			data.SetData(new float[] { 0, 1 }, new float[] { 0, 1 }, DataSortMode.SortedX);
			pane.AddPlot(data);
			pane.CurrentViewMode = ViewMode.Split;

			PlotManagerPanel manager = new PlotManagerPanel();
			manager.Show();
			// Activating the pane makes the manager list its plots.
			WindowEvents.RaiseWindowActivated(pane, EventArgs.Empty);
			Assert.Same(pane, manager.GetActivePlotGroup());
			ListView list = manager.GetDockSite().Controls.OfType<ListView>().Single();
			Assert.Equal(new[] { "f(x)", "x(t), y(t)", "r(t)", "IA" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
			// Of the four, only the added series plot is switched on and selected.
			Assert.Equal(new[] { false, false, false, true }, list.Items.Cast<ListViewItem>().Select(i => i.Checked));
			Assert.Equal(new[] { false, false, false, true }, list.Items.Cast<ListViewItem>().Select(i => i.Selected));

			// A duplicate shows at once; a plot switched on shows in the fragments tree at once.
			pane.SetSelection(pane.PlotGroup.Plots[0]);
			pane.DuplicatePlot();
			// The copy of f(x) is appended at the end of the list as the fifth item.
			Assert.Equal("Copy of f(x)", list.Items[4].Text);
			// Checking r(t) switches that plot on; DoEvents lets the fragments tree update.
			list.Items[2].Checked = true;
			Application.DoEvents();
			// The tree is a private field of the CodeDocumentPane base class.
			TreeView tree = (TreeView)typeof(CodeDocumentPane).GetField("fragmentsTree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane);
			Assert.Contains(tree.Nodes.Cast<TreeNode>(), n => n.Text == "r(t) (PolarPlot)");
			pane.Modified = false;
			pane.CloseDockSite();
			manager.CloseDockSite();
		}
	}
}
