/*
 * Declares a series event delegate and two-valued source/target enums.
 */
namespace App.Lab.PowerSystems
{
	public delegate void SeriesEventHandler(object sender, SeriesEventArgs e);
	public enum SourceKind
	{
		Option0 = 0,
		Option1 = 1
	}

	public enum TargetKind
	{
		Option0 = 0,
		Option1 = 1
	}
}
