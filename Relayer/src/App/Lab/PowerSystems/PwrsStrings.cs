using Workbench.Lab;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// The texts of the power-systems part, from the embedded table App.Lab.PowerSystems.PwrsStrings.txt.
	/// </summary>
	internal static class PwrsStrings
	{
		internal static string GetString(string key)
		{
			return StringTable.Get("App.Lab.PowerSystems.PwrsStrings.txt", key);
		}
	}
}
