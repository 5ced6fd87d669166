using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Workbench.Lab
{
	/// <summary>
	/// String helpers of the workbench.
	/// </summary>
	internal sealed class TextUtil
	{
		private TextUtil() {}

		/// <summary>True for a null or empty string.</summary>
		internal static bool IsEmpty(string s)
		{
			return s == null || s.Length == 0;
		}

		/// <summary>Builds one "description (pattern)|pattern" entry of a file dialog filter.</summary>
		internal static string BuildFileFilter(string description, string extensions)
		{
			return string.Format(Strings.GetString("Format.FileFilter"), description, extensions);
		}

		/// <summary>Builds a filter entry whose description is a string table key.</summary>
		internal static string BuildFileFilterFromKey(string key, string pattern)
		{
			return BuildFileFilter(Strings.GetString(key), pattern);
		}

		/// <summary>Gets a tool tip from a caption: without mnemonic and trailing ellipsis.</summary>
		internal static string ToolTipFromCaption(string text)
		{
			text = RemoveMnemonic(text);
			if (text != null && text.EndsWith("..."))
				text = text.Substring(0, text.Length - 3);
			return text;
		}

		/// <summary>Counts the lines of a text; an empty text has none.</summary>
		internal static int CountLines(string text)
		{
			if (IsEmpty(text))
				return 0;
			int lines = 1;
			foreach (char c in text)
				if (c == '\n')
					lines++;
			return lines;
		}

		/// <summary>Removes the mnemonic marks: "&amp;" goes, "&amp;&amp;" stays as one "&amp;".</summary>
		internal static string RemoveMnemonic(string text)
		{
			if (text == null || text.IndexOf('&') < 0)
				return text;
			StringBuilder sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '&')
				{
					// "&&" keeps one "&", a single "&" is dropped.
					if (i + 1 < text.Length && text[i + 1] == '&')
						sb.Append(text[++i]);
					continue;
				}
				sb.Append(text[i]);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Character tests on strings.
	/// </summary>
	internal sealed class TextChecks
	{
		private TextChecks() {}

		/// <summary>True when the text is not empty and holds digits only.</summary>
		internal static bool IsDigit(string s)
		{
			if (TextUtil.IsEmpty(s))
				return false;
			foreach (char c in s)
				if (!char.IsDigit(c))
					return false;
			return true;
		}
	}

	/// <summary>
	/// Path helpers of the workbench.
	/// </summary>
	internal sealed class PathHelper
	{
		private PathHelper() {}

		/// <summary>True when the file lies in (or below) the directory; case is ignored.</summary>
		internal static bool IsInDirectory(string file, string dir)
		{
			if (TextUtil.IsEmpty(file) || TextUtil.IsEmpty(dir))
				return false;
			dir = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return file.Length > dir.Length + 1
				&& string.Compare(file, 0, dir, 0, dir.Length, true, CultureInfo.InvariantCulture) == 0
				&& (file[dir.Length] == Path.DirectorySeparatorChar || file[dir.Length] == Path.AltDirectorySeparatorChar);
		}

		/// <summary>True when the file lies below the "plugins" folder of the base directory.</summary>
		internal static bool IsUnderPluginsDir(string file, string baseDir)
		{
			return IsInDirectory(file, Path.Combine(baseDir, "plugins"));
		}

		/// <summary>
		/// Expands a list file name: a rooted name as it is, a relative one first under the
		/// application folder and then under the user's application data folder.
		/// </summary>
		internal static string[] GetListFilePaths(string listFile)
		{
			ArrayList paths = new ArrayList();
			string name = listFile.Replace('\\', Path.DirectorySeparatorChar);
			if (Path.IsPathRooted(name))
			{
				paths.Add(name);
			}
			else
			{
				paths.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
				if (AppHost.UserAppDataPath != null)
					paths.Add(Path.Combine(AppHost.UserAppDataPath, name));
			}
			return (string[])paths.ToArray(typeof(string));
		}
	}
}
