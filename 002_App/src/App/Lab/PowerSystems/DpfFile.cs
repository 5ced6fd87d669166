namespace App.Lab.PowerSystems
{
	/// <summary>
	/// The private constructor blocks instances, which leaves the static Create as the only entry
	/// point.
	/// </summary>
	internal sealed class DpfFile
	{
		private DpfFile()
		{
		}
		internal static ProjectDocument Create(string s, object o)
		{
			return null;
		}
	}
}
