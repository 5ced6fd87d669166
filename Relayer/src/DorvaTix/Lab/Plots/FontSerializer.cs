using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// Font to text and back for the XML files (XmlSerializer cannot write a Font), in the
	/// invariant FontConverter form, e.g. "Arial, 8pt, style=Bold".
	/// </summary>
	internal static class FontSerializer
	{
		private static readonly FontConverter converter = new FontConverter();

		internal static string ToText(Font font)
		{
			if(font == null)
			{
				return null;
			}
			return converter.ConvertToString(null, CultureInfo.InvariantCulture, font);
		}

		internal static Font FromText(string text)
		{
			if(text == null || text.Length == 0)
			{
				return null;
			}
			return converter.ConvertFromString(null, CultureInfo.InvariantCulture, text) as Font;
		}
	}
}
