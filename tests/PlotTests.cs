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
		static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade");

		public PlotTests()
		{
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us", false);
		}

		/// <summary>A chart whose 100 x 80 pixel plot area shows x0..x1, y0..y1.</summary>
		static SurfacePlot Chart(float x0, float x1, float y0, float y1)
		{
			SurfacePlot chart = new SurfacePlot();
			chart.SetPlotArea(new Rectangle(0, 0, 100, 80));
			chart.ZoomTo(x0, y0, x1, y1, false);
			return chart;
		}

		static bool IsRed(Color c)
		{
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
		public void FxFormulaIsCompiledAndKeepsItsParametersOverARebuild()
		{
			SurfacePlot chart = new SurfacePlot();
			FXPlot fx = new FXPlot();
			fx.Declarations = "public double A { get; set; }";
			fx.Initializer = "A = 2;";
			fx.Formula = "return A * Math.Sin(x);";
			chart.AddPlot(fx);
			chart.ClearCompiledCode();
			Assert.True(chart.BuildOptions.BuildSucceeded);
			Assert.Equal(2, fx.FxFunctionOwner.f(Math.PI / 2), 6);
			// A value set on the compiled owner survives the next build.
			fx.Parameters.GetType().GetProperty("A").SetValue(fx.Parameters, 3.0, null);
			chart.ClearCompiledCode();
			Assert.Equal(3, fx.FxFunctionOwner.f(Math.PI / 2), 6);
		}

		[Fact]
		public void BrokenFormulaLeavesThePlotWithoutOwner()
		{
			SurfacePlot chart = Chart(-5, 5, -5, 5);
			XYTPlot xyt = new XYTPlot();
			xyt.XFormula = "return Math.Cos(t);";
			xyt.YFormula = "return y;";
			chart.AddPlot(xyt);
			chart.ClearCompiledCode();
			Assert.False(chart.BuildOptions.BuildSucceeded);
			Assert.NotEmpty(chart.BuildOptions.Errors);
			Assert.Null(xyt.ParamFunctionOwner);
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
			Assert.Equal(2, chart.ZoomIndex);
			Assert.Equal(3, chart.ZoomSteps);
			Assert.Equal(1, chart.StepZoom(-1));
			Assert.Equal(4, chart.XAxis.Maximum);
			Assert.Equal(0, chart.StepZoom(-5));
			Assert.Equal(-5, chart.XAxis.Minimum);
			chart.StepZoom(1);
			chart.ZoomTo(3, 3, 4, 4, true);
			Assert.Equal(3, chart.ZoomSteps);
			Assert.Equal(2, chart.ZoomIndex);
		}

		[Fact]
		public void PlotManagerListsThePlotsOfTheActivatedGroup()
		{
			SurfacePlot group = new SurfacePlot();
			group.InitializeNew();
			DataPlot data = new DataPlot();
			data.Title = "IA";
			data.SetData(new float[] { 0, 1 }, new float[] { 0, 1 }, DataSortMode.SortedX);
			group.AddPlot(data);
			PlotGroupPane pane = new PlotGroupPane();
			typeof(PlotGroupPane).GetField("plotGroup", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pane, group);
			pane.SetSelection(data);

			TestHost.Ensure();
			PlotManagerPanel manager = new PlotManagerPanel();
			manager.EnsureLoaded();
			WindowEvents.RaiseWindowActivated(pane, EventArgs.Empty);
			Assert.Same(pane, manager.GetActivePlotGroup());
			ListView list = manager.GetDockSite().Controls.OfType<ListView>().Single();
			Assert.Equal(new[] { "f(x)", "x(t), y(t)", "IA" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
			Assert.Equal(new[] { false, false, true }, list.Items.Cast<ListViewItem>().Select(i => i.Checked));
			Assert.Equal(new[] { false, false, true }, list.Items.Cast<ListViewItem>().Select(i => i.Selected));
		}
	}
}
