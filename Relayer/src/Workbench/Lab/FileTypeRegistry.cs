using System;
using System.IO;
using System.Collections;		
using System.ComponentModel;
using System.Globalization;
using System.Text;
using DocumentEditing;

namespace Workbench.Lab 
{
	/// <summary>
	/// Represents the contributions made by a type of editor for supported file extensions.
	/// </summary>
	public sealed class FileTypeRegistry : ISupportInitialize
	{
		/// <summary>
		/// Set by every Register call and cleared once BuildFilterString has rebuilt the cached
		/// filter string.
		/// </summary>
		private bool fileOpenDirty;
		private string fileOpenFilter;
		private EditorTypeInfo[] fileOpenFilterItems;
		private EditorTypeInfo[] openWithFilterItems;
	
		/// <summary>
		/// Registrations collect here until EndInit copies them into fixed arrays and sets these
		/// lists to null, so registering after EndInit fails.
		/// </summary>
		private ArrayList tempFileOpenFilterItems = new ArrayList();
		private ArrayList tempOpenWithFilterItems = new ArrayList();

		internal FileTypeRegistry()
		{
			AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(OnAssemblyLoad);
		}

		/// <summary>
		/// Fills in the Type of editors registered by type name once their assembly is loaded. It
		/// does nothing before EndInit has built the arrays.
		/// </summary>
		void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			if (args.LoadedAssembly.IsDynamic || fileOpenFilterItems == null || openWithFilterItems == null)
				return;

			string assemblyFile = args.LoadedAssembly.Location;
			// Assemblies under the plugins folder are matched by their path relative to the base
			// directory, without regard to case, so a registered assemblyFile must use that form.
			if (PathHelper.IsUnderPluginsDir(assemblyFile, AppDomain.CurrentDomain.BaseDirectory))
				assemblyFile = assemblyFile.Substring(AppDomain.CurrentDomain.BaseDirectory.Length).ToLower(CultureInfo.InvariantCulture);

			for (int i = 0; i < fileOpenFilterItems.Length; i++)
			{
				EditorTypeInfo item = fileOpenFilterItems[i];
				// Only unresolved entries are looked up, so an editor registered with an actual
				// Type is never replaced.
				if (item.Type == null && string.Compare(item.AssemblyFile, assemblyFile, true, CultureInfo.InvariantCulture) == 0)
					item.Type = args.LoadedAssembly.GetType(item.TypeName);
			}

			for (int i = 0; i < openWithFilterItems.Length; i++)
			{
				EditorTypeInfo item = openWithFilterItems[i];
				if (item.Type == null && string.Compare(item.AssemblyFile, assemblyFile, true, CultureInfo.InvariantCulture) == 0)
					item.Type = args.LoadedAssembly.GetType(item.TypeName);
			}
		}

		/// <summary>
		/// Adds supported file extensions for an editor type using the specified name, description, supported extensions, default editor command name and type.
		/// </summary>
		/// <param name="name">The name of the editor item.</param>
		/// <param name="description">The human readable description of the editor item.</param>
		/// <param name="extensions">A list of file extensions, separated by semi-colon (;) characters, that are supported by the editor type.</param>
		/// <param name="editorName">The name of the menu command used to activate an editor.</param>
		/// <param name="type">The type of editor for which the item is registered.</param>
		public void Register(string name, string description, string extensions, string editorName, Type type)
		{
			Register(name, description, extensions, editorName, type, FilterUse.All);
		}

		/// <summary>
		/// Adds supported file extensions for an editor type using the specified name, description, supported extensions, default editor command name, type and usage.
		/// </summary>
		/// <param name="name">The name of the editor item.</param>
		/// <param name="description">The human readable description of the editor item.</param>
		/// <param name="extensions">A list of file extensions, separated by semi-colon (;) characters, that are supported by the editor type.</param>
		/// <param name="editorName">The name of the menu command used to activate an editor.</param>
		/// <param name="type">The type of editor for which the item is registered.</param>
		/// <param name="use">The location or locations where the editor supports the file extensions.</param>
		public void Register(string name, string description, string extensions, string editorName, Type type, FilterUse use)
		{
			// A use of None registers nothing and leaves the cached filter string as it is.
			if (use == FilterUse.None)
				return;
	
			// One shared item goes into both lists when use covers FileOpen and OpenWith.
			EditorTypeInfo item = new EditorTypeInfo(name, description, extensions, editorName, type);
			if ((use & FilterUse.FileOpen) != 0)
				tempFileOpenFilterItems.Add(item);
			if ((use & FilterUse.OpenWith) != 0)
				tempOpenWithFilterItems.Add(item);

			fileOpenDirty = true;
		}

		/// <summary>
		/// Begins the initialization.
		/// </summary>
		public void BeginInit()
		{
		}

		/// <summary>
		/// Adds supported file extensions for an editor type using the specified name, description, supported extensions, default editor command name and type.
		/// </summary>
		/// <param name="name">The name of the editor item.</param>
		/// <param name="description">The human readable description of the editor item.</param>
		/// <param name="extensions">A list of file extensions, separated by semi-colon (;) characters, that are supported by the editor type.</param>
		/// <param name="editorName">The name of the menu command used to activate an editor.</param>
		/// <param name="editorType">The name of the editor type for which the item is registered, including the namespace but not the assembly.</param>
		/// <param name="assemblyFile">The name of the assembly that the specified <paramref name="editorType"/> lives in.</param>
		public void Register(string name, string description, string extensions, string editorName, string editorType, string assemblyFile)
		{
			Register(name, description, extensions, editorName, editorType, assemblyFile, FilterUse.All);
		}
	
		/// <summary>
		/// Adds supported file extensions for an editor type using the specified name, description, supported extensions, default editor command name, type and usage.
		/// </summary>
		/// <param name="name">The name of the editor item.</param>
		/// <param name="description">The human readable description of the editor item.</param>
		/// <param name="extensions">A list of file extensions, separated by semi-colon (;) characters, that are supported by the editor type.</param>
		/// <param name="editorName">The name of the menu command used to activate an editor.</param>
		/// <param name="editorType">The name of the editor type for which the item is registered, including the namespace but not the assembly.</param>
		/// <param name="assemblyFile">The name of the assembly that the specified <paramref name="editorType"/> lives in.</param>
		/// <param name="use">The location or locations where the editor supports the file extensions.</param>
		public void Register(string name, string description, string extensions, string editorName, string editorType, string assemblyFile, FilterUse use)
		{
			if (use == FilterUse.None)
				return;

			EditorTypeInfo item = new EditorTypeInfo(name, description, extensions, editorName, editorType, assemblyFile);
			if ((use & FilterUse.FileOpen) != 0)
				tempFileOpenFilterItems.Add(item);
			if ((use & FilterUse.OpenWith) != 0)
				tempOpenWithFilterItems.Add(item);
	
			fileOpenDirty = true;
		}

		internal EditorTypeInfo[] GetFiltersForFile(string fileName)
		{
			// The trailing semicolon stops partial matches. For "a.cs" the key is "*.cs;", which
			// matches "*.cs;*.txt;" but not "*.csv;".
			string dotExt = "*" + Path.GetExtension(fileName) + ";";
			EditorTypeInfo[] filteredItems = new EditorTypeInfo[fileOpenFilterItems.Length];
			int filteredCount = 0;

			for (int i = 0; i < fileOpenFilterItems.Length; i++)
			{
				EditorTypeInfo fileOpenFilter = fileOpenFilterItems[i];
				string foExtension = fileOpenFilter.extensions + ";";
				// An editor listing "*.*" accepts every file, including one with no extension.
				if (foExtension.IndexOf(dotExt) >= 0 || foExtension.IndexOf("*.*") >= 0)
				{
					filteredItems[filteredCount] = fileOpenFilter;
					filteredCount++;
				}
			}

			// The result is trimmed only when some filters were skipped. When all matched, the
			// full-size array is returned as it is.
			if (filteredCount != fileOpenFilterItems.Length)
			{
				EditorTypeInfo[] newFilteredItems = new EditorTypeInfo[filteredCount];
				Array.Copy(filteredItems, newFilteredItems, filteredCount);
				return newFilteredItems;
			}

			return filteredItems;
		}

		internal EditorTypeInfo FindFilterForFile(string fileName)
		{
			// The extension is lowercased, so the registered extensions must also be lowercase to
			// match. The first matching filter wins, so registration order sets the priority.
			string ext = Path.GetExtension(fileName).ToLower(CultureInfo.InvariantCulture);
			// A file with no extension gets no filter here, and "*.*" entries are not considered.
			if (ext.Length != 0)
			{
				string dotExt = "*" + ext + ";";
				for (int i = 0; i < fileOpenFilterItems.Length; i++)
				{
					EditorTypeInfo fileOpenFilter = fileOpenFilterItems[i];
					if ((fileOpenFilter.extensions + ";").IndexOf(dotExt) >= 0)
						return fileOpenFilter;
				}
			}
			return null;
		}

		internal int FileOpenFilterCount
		{
			get { return fileOpenFilterItems.Length; }
		}

		internal EditorTypeInfo GetFilter(int index)
		{
			return fileOpenFilterItems[index];
		}
	
		internal EditorTypeInfo FindFilterByName(string name)
		{
			for (int i = 0; i < fileOpenFilterItems.Length; i++)
			{
				EditorTypeInfo fileOpenFilter = fileOpenFilterItems[i];
				if (fileOpenFilter.Name == name)
					return fileOpenFilter;
			}
			return null;
		}

		/// <summary>
		/// The result is cached until a later Register sets the dirty flag again.
		/// </summary>
		internal string BuildFilterString()
		{
			if (fileOpenDirty)
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < fileOpenFilterItems.Length; i++)
				{
					sb.Append(fileOpenFilterItems[i].fileFilter);
					sb.Append("|");
				}

				// Outside integrated hosting an "All files" entry takes the place of the trailing
				// separator. Inside it, the last "|" is removed instead.
				if (!AppHost.IsIntegrated)
				{
					sb.Append(String.Format(Strings.GetString("Format.FileFilter"), Strings.GetString("Text.AllFiles"), "*.*"));
				}
				else
					sb.Remove(sb.Length - 1, 1);

				fileOpenFilter = sb.ToString();

				fileOpenDirty = false;
			}
			return fileOpenFilter;
		}
	
		/// <summary>
		/// Builds the open-with list for the editor's concrete type. Entries whose extensions
		/// contain the file's extension are moved to the front.
		/// </summary>
		internal string BuildEditorFilter(DocumentForm editor)
		{
			string ext = Path.GetExtension(editor.FileName);
			StringBuilder owsb = new StringBuilder();
			// Going backwards while inserting matches at index 0, and the others ahead of the
			// non-matching entries already listed, keeps both groups in registration order.
			int rest = 0;
			for (int i = openWithFilterItems.Length - 1; i >= 0; i--)
			{
				EditorTypeInfo owf = openWithFilterItems[i];
				bool matchType = false;
				// Entries whose type has not been resolved yet never match.
				if (owf.Type != null)
					matchType = owf.Type == editor.GetType();
				if (matchType)
				{
					if (owf.extensions.IndexOf(ext) >= 0)
						owsb.Insert(0, owf.fileFilter + "|");
					else
					{
						owsb.Insert(owsb.Length - rest, owf.fileFilter + "|");
						rest += owf.fileFilter.Length + 1;
					}
				}
			}
			// Removes the trailing "|"; an empty result stays empty.
			if (owsb.Length != 0)
				owsb.Remove(owsb.Length - 1, 1);
			return owsb.ToString();
		}

		/// <summary>
		/// END initialization.
		/// </summary>
		public void EndInit()
		{
			// Must run before any lookup, because every query method reads these arrays.
			fileOpenFilterItems = new EditorTypeInfo[tempFileOpenFilterItems.Count];
			tempFileOpenFilterItems.CopyTo(fileOpenFilterItems);
			tempFileOpenFilterItems = null;
	
			openWithFilterItems = new EditorTypeInfo[tempOpenWithFilterItems.Count];
			tempOpenWithFilterItems.CopyTo(openWithFilterItems);
			tempOpenWithFilterItems = null;
		}
	}
}
