using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Workbench.Lab
{
	/// <summary>
	/// Reads the string tables shipped as embedded text resources: one "Key=Text" per line,
	/// '#' starts a comment line, \n \t and \\ are escapes in the text.
	/// </summary>
	internal sealed class StringTable
	{
		private StringTable() {}

		static Hashtable tables = new Hashtable();

		/// <summary>
		/// Gets the text of a key; an unknown key (or a missing table) gives the key itself.
		/// </summary>
		internal static string Get(string resourceName, string key)
		{
			Hashtable table;
			lock (tables)
			{
				table = tables[resourceName] as Hashtable;
				if (table == null)
				{
					table = Load(resourceName);
					tables[resourceName] = table;
				}
			}
			string text = table[key] as string;
			return text != null ? text : key;
		}

		static Hashtable Load(string resourceName)
		{
			Hashtable table = new Hashtable();
			using (Stream stream = ObjectStorage.GetResourceStream(typeof(StringTable), resourceName))
			{
				if (stream == null)
					return table;
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						int eq = line.IndexOf('=');
						if (line.StartsWith("#") || eq <= 0)
							continue;
						table[line.Substring(0, eq).Trim()] = Unescape(line.Substring(eq + 1));
					}
				}
			}
			return table;
		}

		static string Unescape(string s)
		{
			if (s.IndexOf('\\') < 0)
				return s;
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					c = n == 'n' ? '\n' : n == 't' ? '\t' : n;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// The workbench string table (Workbench.Lab.Strings.txt).
	/// </summary>
	internal sealed class Strings
	{
		private Strings() {}

		const string ResourceName = "Workbench.Lab.Strings.txt";

		internal static string GetString(string key)
		{
			return StringTable.Get(ResourceName, key);
		}
	}

	/// <summary>
	/// The application string table (Workbench.Lab.AppStrings.txt).
	/// </summary>
	internal sealed class AppStrings
	{
		private AppStrings() {}

		internal static string GetString(string key)
		{
			return StringTable.Get("Workbench.Lab.AppStrings.txt", key);
		}
	}
}
