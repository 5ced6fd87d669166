using System;
namespace DorvaTix.Lab.Plots
{
	public enum PlotStyle
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3
	}

	public enum PlotTool
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
		Option5 = 5
	}

	/// <summary>
	/// The values are powers of two, so Option1 | Option2 gives 3.
	/// </summary>
	[Flags]
	public enum DataSortMode
	{
		None = 0,
		Option1 = 1,
		Option2 = 2
	}

	public enum TickPosition
	{
		Invisible = 0,
		Outer = 1
	}

	public enum AxisOrientation
	{
		Option0 = 0,
		Option1 = 1
	}
}
