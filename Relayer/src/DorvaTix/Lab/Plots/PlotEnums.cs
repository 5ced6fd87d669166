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
		Pointer = 0, Select = 0,
		Trace = 1,
		MoveSelection = 2, Pan = 2,
		ResizeHorizontal = 3,
		ResizeVertical = 4,
		SelectArea = 5
	}

	/// <summary>
	/// The values are powers of two, so SortedX | SortedY gives 3.
	/// </summary>
	[Flags]
	public enum DataSortMode
	{
		Default = 0,
		SortedX = 1,
		SortedY = 2
	}

	public enum TickPosition
	{
		Invisible = 0,
		Outer = 1
	}

	public enum AxisOrientation
	{
		Vertical = 0,
		Horizontal = 1
	}
}
