namespace DorvaTix.Lab.Plots
{
	public abstract partial class Plot2DGeneric
	{
		/// <summary>
		/// The chart the plot belongs to; SurfacePlot.AddPlot and LinkAxesAndPlots set it.
		/// </summary>
		internal SurfacePlot Chart
		{
			get {return chart;}
			set {chart = value;}
		}

		/// <summary>
		/// The chart whose axes and scales map the plot to the screen.
		/// </summary>
		internal SurfacePlot ViewportMetrics
		{
			get {return chart;}
		}
	}
}
