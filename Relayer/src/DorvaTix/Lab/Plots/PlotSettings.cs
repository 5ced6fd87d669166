using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// The point symbols offered by the glyph selector: the built-in ones (DefaultSettings) and
	/// those the user pasted (UserSettings, kept in PlotSymbols.xml in the user's application data
	/// folder).
	/// </summary>
	public class PlotSettings
	{
		private const string FileName = "PlotSymbols.xml";
		private static PlotSettings defaultSettings;
		private static PlotSettings userSettings;
		private ArrayList symbols = new ArrayList();
		private bool persistent;

		public PlotSettings()
		{
		}

		/// <summary>
		/// For XmlSerializer.
		/// </summary>
		public Symbol[] Symbols
		{
			get {return (Symbol[])symbols.ToArray(typeof(Symbol));}
			set
			{
				symbols.Clear();
				if(value != null)
				{
					symbols.AddRange(value);
				}
			}
		}

		public static PlotSettings DefaultSettings
		{
			get
			{
				if(defaultSettings == null)
				{
					PlotSettings s = new PlotSettings();
					foreach(char c in "+x*o.#")
					{
						s.symbols.Add(new Symbol("Arial", FontStyle.Regular, c));
					}
					foreach(char c in "\u25CF\u25CB\u25A0\u25A1\u25B2\u25B3\u25C6\u25C7\u2022")
					{
						s.symbols.Add(new Symbol("DejaVu Sans", FontStyle.Regular, c));
					}
					defaultSettings = s;
				}
				return defaultSettings;
			}
		}

		public static PlotSettings UserSettings
		{
			get
			{
				if(userSettings == null)
				{
					PlotSettings s = null;
					try
					{
						if(File.Exists(GetFilePath()))
						{
							s = ObjectStorage.ReadXmlFile(GetFilePath(), typeof(PlotSettings)) as PlotSettings;
						}
					}
					catch(InvalidOperationException)
					{
						// An unreadable file starts an empty list.
					}
					userSettings = s != null ? s : new PlotSettings();
					userSettings.persistent = true;
				}
				return userSettings;
			}
		}

		/// <summary>
		/// The default symbols followed by the user's.
		/// </summary>
		public static Symbol[] GetSymbols()
		{
			ArrayList all = new ArrayList(DefaultSettings.symbols);
			all.AddRange(UserSettings.symbols);
			return (Symbol[])all.ToArray(typeof(Symbol));
		}

		public void AddSymbol(string fontName, FontStyle style, char charCode)
		{
			symbols.Add(new Symbol(fontName, style, charCode));
			Save();
		}

		public void RemoveSymbolAt(int index)
		{
			symbols.RemoveAt(index);
			Save();
		}

		private void Save()
		{
			if(persistent)
			{
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(GetFilePath()));
					ObjectStorage.WriteXmlFile(this, GetFilePath());
				}
				catch(IOException)
				{
					// The symbols stay for this session.
				}
				catch(UnauthorizedAccessException)
				{
				}
			}
		}

		private static string GetFilePath()
		{
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.ProductName), FileName);
		}
	}
}
