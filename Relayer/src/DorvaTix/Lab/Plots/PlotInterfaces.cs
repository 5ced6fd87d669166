/*
 * Contracts for plot drawing: batched init, step and exit calls, painting, scalar and parametric
 * functions, point sources, color mapping and rendering into a bitmap over a given width, height
 * and range.
 */
using System.Drawing;
using System.Windows.Forms;
using MenuReaders.Lab.Forms;

namespace DorvaTix.Lab.Plots
{
	public interface IBatchCommands
	{
		void BatchInit();
		void BatchStep(int n);
		void BatchExit();
	}
	
	public interface IRenderable
	{
		void Render();
	}

	public interface IPaintablePlot
	{
		void Paint(PaintEventArgs e);
		/// <summary>
		/// Repeats the IBatchCommands methods without inheriting that interface, so an
		/// IPaintablePlot does not pass an IBatchCommands cast or type check.
		/// </summary>
		void BatchInit();
		void BatchStep(int n);
		void BatchExit();
	}

	public interface IFormulaFunction
	{
		double f(double x);
	}

	public interface IScalarFunction
	{
		double Evaluate(double a);
	}

	public interface IParametricCurve
	{
		double X(double t);
		double Y(double t);
	}

	public interface IPointSource
	{
		PointF GetPoints();
	}

	public interface IColorMap
	{
		double f(double x, double y);
		System.Drawing.Color MapColor(double x, double y, double z);
	}

	public interface IRasterRenderer
	{
		void Render(Bitmap bmp, int w, int h, double xmin, double ymax, double xdiv, double ydiv);
	}
}
