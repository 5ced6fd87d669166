/*
 * Specializes the file-list dialog for picking assembly references. It limits browsing to .dll and
 * .exe files and puts the .NET directory first in the folder menu. Chosen files that lie inside
 * that directory are stored by bare file name, after the base class has rewritten the paths.
 */
using System.Windows.Forms;
using System.IO;

using Workbench.Lab;

namespace Dialogs
{
	/// <summary>
	/// Edit assembly references.
	/// </summary>
	internal class AsmRefDialog:FileListDialog
	{
		public AsmRefDialog()
		{
			// File filters
			FileFilter=TextUtil.BuildFileFilterFromKey("Text.DllFiles", "*.dll")+
				"|"+TextUtil.BuildFileFilterFromKey("Text.ExeFiles", "*.exe");

			// The prompt
			Prompt=Strings.GetString("AsmRefDlg.Prompt");
		}

		#region Overrides

		protected override void LoadFolders()
		{
			// Adding this entry before the base call puts the .NET directory ahead of the document
			// and program folders in the menu.
			AddFolder(new FolderEntry(Strings.GetString("Text.DotNetDir"),
				AppHost.DotNetDirectory));
			base.LoadFolders ();
		}

		protected override void BeforeAddNewFiles(string[] filenames)
		{
			base.BeforeAddNewFiles (filenames);

			// Show .Net assemblies just by name
			int count=filenames.Length;
			for (int i=0; i<count; i++)
			{
				string fileName=filenames[i];
				// Runs on each name after the base call has already rewritten it in place.
				if (PathHelper.IsInDirectory(fileName, AppHost.DotNetDirectory))
				{
					filenames[i]=Path.GetFileName(fileName);
				}
			}
		}
		#endregion	// Overrides
	}
}
