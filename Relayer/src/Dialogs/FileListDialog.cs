using System;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;

using Workbench.Lab;
using MenuReaders.Lab.Forms;
using Dialogs;

namespace Dialogs
{
	/// <summary>
	/// base dialog for editing lists of file and folder names.
	/// </summary>
	internal class FileListDialog : BaseDialog
	{
		#region Declarations

		/// <summary>
		/// Set by toolbar changes and file additions; EditFileList copies the list back only when
		/// this is true.
		/// </summary>
		bool		isDirty;
		ListBox		listBox;
		ArrayList	folders;
		string		folderListPath;
		string		programDir;
		public		string	DocumentDir;
		OpenFileDialog		openFileDialog;
		ContextMenu			folderMenu;

		#endregion	// Declarations

		#region Constructors

		public FileListDialog()
		{
			// Prepare the temporary data
			programDir=Application.StartupPath;

			// Add the components
			SuspendLayout();

			// The prompt
			SetOkCancelButtons(Strings.GetString("FileRefDlg.Prompt"));

			// Add the file choosing dialog
			openFileDialog=new OpenFileDialog();
			openFileDialog.Filter=TextUtil.BuildFileFilterFromKey("Text.AllFiles", "*.*");
			openFileDialog.Multiselect=true;
			openFileDialog.RestoreDirectory=true;

			// Add the list box
			listBox=new ListBox();
			listBox.Dock=DockStyle.Fill;
			listBox.IntegralHeight=false;
			listBox.SelectionMode=SelectionMode.MultiExtended;
			// Sorted, so EditFileList returns the entries in sorted order rather than input order.
			listBox.Sorted=true;

			Controls.Add(listBox);
			// Brought to the front so it docks last and fills what the prompt and toolbar leave.
			listBox.BringToFront();

			// Add the toolbar with the "Browse" button
			folderMenu=new ContextMenu();
			ListManagerToolBar toolBar=new ListManagerToolBar(listBox, true, false, true, false);
			toolBar.NewButtonText=Strings.GetString("Label.Browse");
			toolBar.NewButtonMenu=folderMenu;
			toolBar.NewItem+=new EventHandler(OnBrowse);
			toolBar.Deleted+=new EventHandler(OnListChanged);

			Controls.Add(toolBar);
			toolBar.SendToBack();

			// Layout the controls
			ContentSize=new Size(45, 15);

			OnApplyLayout();

			ResumeLayout();
		}

		#endregion	// Constructors

		#region Event Handling

		/// <summary>
		/// Pick a folder from the context menu and switch to the browse dialog.
		/// </summary>
		void OnFolderSelected(object sender, EventArgs e)
		{
			// Fill in the dialog
			openFileDialog.FileName=null;

			MenuItem mi=(MenuItem) sender;

			openFileDialog.RestoreDirectory=true;
			// Menu items are added in the same order as folders in OnLoad, so the item index
			// selects the matching entry.
			openFileDialog.InitialDirectory=((FolderEntry) folders[mi.Index]).Value.ToString();

			if (openFileDialog.ShowDialog(this)==DialogResult.OK)
			{
				AddSelectedFiles();
			}
		}

		/// <summary>
		/// Track changes.
		/// </summary>
		void OnListChanged(object sender, EventArgs e)
		{
			isDirty=true;
		}

		/// <summary>
		/// Browse for a new folder/file.
		/// </summary>
		void OnBrowse(object sender, EventArgs e)
		{
			// Pick a file
			if (openFileDialog.ShowDialog(this)==DialogResult.OK)
			{
				AddSelectedFiles();
			}
		}

		/// <summary>
		/// Add & track selected files.
		/// </summary>
		void AddSelectedFiles()
		{
			string[] filenames=openFileDialog.FileNames;
			// Names are rewritten in place before the duplicate check, so duplicates are compared
			// in their rewritten form.
			BeforeAddNewFiles(filenames);

			// Add the pretty relative file names
			for (int i=0; i<filenames.Length; i++)
			{
				string fileName=filenames[i];
				if (!listBox.Items.Contains(fileName))
				{
					listBox.Items.Add(fileName);
				}
			}

			// Signal a change
			isDirty=true;

			// Prepare the next click
			openFileDialog.FileName=null;
		}

		#endregion	// Event Handling

		#region Properties

		public string FolderListPath
		{
			get
			{
				return folderListPath;
			}
			set
			{
				folderListPath=value;
			}
		}
		public string FileFilter
		{
			get
			{
				return openFileDialog.Filter;
			}
			set
			{
				openFileDialog.Filter=value;
			}
		}
		public bool IsDirty
		{
			get
			{
				return isDirty;
			}
		}

		#endregion	// Properties

		#region Overrides

		protected override void OnTextChanged(EventArgs e)
		{
			// Use the title for the file dialog too
			openFileDialog.Title=Text;

			base.OnTextChanged (e);
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Read additional folders
			folders=new ArrayList();
			LoadFolders();

			EventHandler eh=new EventHandler(OnFolderSelected);
			foreach (FolderEntry pair in folders)
			{
				folderMenu.MenuItems.Add(pair.Name, eh);
			}
		}

		#endregion	// Overrides

		#region Utility Methods

		/// <summary>
		/// Handle new file names.
		/// </summary>
		/// <param name="filenames">An array of file names to add.
		///  The function must replace the array items with the
		///  actual file names.</param>
		protected virtual void BeforeAddNewFiles(string[] filenames)
		{
			for (int i=0; i<filenames.Length; i++)
			{
				string fileName=filenames[i];
				// The document folder is tested first, so a file that matches both folders gets
				// the document-relative form.
				if (!TextUtil.IsEmpty(DocumentDir) && PathHelper.IsInDirectory(
					fileName, DocumentDir))
				{
					// The +1 also drops the separator: with DocumentDir "C:\Proj",
					// "C:\Proj\lib\a.dll" becomes "lib\a.dll".
					filenames[i]=fileName.Substring(
						DocumentDir.Length+1);
				}
				else if (PathHelper.IsInDirectory(fileName, programDir))
				{
					// The separator is kept, e.g. "$(ProgramDir)\x.dll".
					filenames[i]="$(ProgramDir)"+
						fileName.Substring(
						programDir.Length);
				}
			}
		}

		/// <summary>
		/// Add a folder to the menu.
		/// </summary>
		protected void AddFolder(FolderEntry pair)
		{
			folders.Add(pair);
		}

		protected virtual void LoadFolders()
		{
			// The document folder shortcut is offered only if that directory exists; the program
			// folder always is.
			if (Directory.Exists(DocumentDir))
			{
				AddFolder(new FolderEntry(
					Strings.GetString("Text.DocumentDir"),
					DocumentDir));
			}
			AddFolder(new FolderEntry(Strings.GetString("Text.ProgramDir"),
				programDir));
			if (TextUtil.IsEmpty(folderListPath))
				return;

			// Additional folders
			foreach (string listFile in PathHelper.GetListFilePaths(folderListPath))
			{
				// Missing list files are skipped without notice.
				if (!File.Exists(listFile))
					continue;

				using (StreamReader sr=new StreamReader(listFile))
				{
					string line; string[] parts;
					while ((line=sr.ReadLine())
						!=null)
					{
						parts=line.Split(new char[] { '|' });
						// Lines are "text|folder"; lines with no '|' or more than one are ignored.
						if (parts.Length==2)
						{
							FolderEntry pair=new FolderEntry(
								parts[0], parts[1]);
							AddFolder(pair);
						}
					}
				}
			}
		}

		#endregion	// Utility Methods

		#region Other Methods

		/// <summary>
		/// Fill in the list of files and return the collection.
		/// </summary>
		/// <param name="data">A <see cref="StringCollection"/>
		/// with the initial data.</param>
		/// <returns>A <see cref="StringCollection"/> containing
		/// the new set of strings.</returns>
		public StringCollection EditFileList(StringCollection data)
		{
			ListBox.ObjectCollection items=listBox.Items;
			items.Clear();

			if (data!=null)
			{
				foreach (string s in data)
				{
					listBox.Items.Add(s);
				}
			}

			// If nothing changed, leave
			if (ShowDialog()==DialogResult.OK && isDirty)
			{
				// Rebuild the vector
				if (data==null)
				{
					data=new StringCollection();
				}
				else
				{
					// The caller's collection is cleared and refilled in place, so the same
					// instance is returned.
					data.Clear();
				}
				foreach (string s in listBox.Items)
				{
					data.Add(s);
				}
			}

			return data;
		}

		#endregion	// Other Methods
	}
}
