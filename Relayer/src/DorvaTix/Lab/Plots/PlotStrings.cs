using Workbench.Lab;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// The plot area's texts, from the embedded table DorvaTix.Lab.Plots.PlotStrings.txt.
	/// </summary>
	internal static class PlotStrings
	{
		private const string TableName = "DorvaTix.Lab.Plots.PlotStrings.txt";

		internal static string GetString(string key)
		{
			return StringTable.Get(TableName, key);
		}
	}
}
