using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using DocumentEditing;
using Dialogs;
using MenuReaders.Lab.Forms;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// Commands of the main window (set "App", context "Application"): files, recent files,
	/// tool windows, about and exit. They act on <see cref="AppHost.ActiveEditor"/>.
	/// </summary>
	internal class WfmMenus : CommandHandler
	{
		#region Member definitions

		/// <summary>
		/// Command ids. Positional: the value indexes CommandSet.GetItems(), so the order must
		/// match the Command elements of the set.
		/// </summary>
		enum AppCommand
		{
			CmdFileNew,
			CmdFileOpen,
			CmdFileOpenWith,
			CmdFileReload,
			CmdFileSave,
			CmdFileSaveAs,
			CmdFileClose,
			CmdFileShowFolder,
			CmdFileRecent1,
			CmdFileRecent2,
			CmdFileRecent3,
			CmdFileRecent4,
			CmdFileRecent5,
			CmdFileRecent6,
			CmdFileRecent7,
			CmdFileRecent8,
			CmdFileExit,
			CmdViewProperties,
			CmdViewErrorList,
			CmdViewPlotManager,
			CmdHelpDebugger,
			CmdHelpAbout,
		}

		/// <summary>
		/// Number of recent-file commands (CmdFileRecent1 .. CmdFileRecent8).
		/// </summary>
		const int RecentCount = 8;

		#endregion

		#region ctor

		public WfmMenus()
		{
			// Recent file captions are refreshed whenever another window becomes active, which is
			// also when the main menu is merged again.
			WindowEvents.WindowActivated += new EventHandler(OnWindowActivated);
			UpdateRecentFiles();
		}

		#endregion

		#region Message handlers

		protected override void CommandExecute(CommandEventArgs e)
		{
			AppCommand id = (AppCommand)e.GetItem().Index;
			DocumentForm doc = AppHost.ActiveEditor;
			switch(id)
			{
				case AppCommand.CmdFileNew:
					NewDocument(e.GetItem().Caption);
					break;
				case AppCommand.CmdFileOpen:
					string fileName = AppHost.ShowOpenOrSaveDialog(null,
						AppHost.FileFilters.BuildFilterString(), FileAccess.Read, false);
					if(fileName != null)
						Open(fileName, -1);
					break;
				case AppCommand.CmdFileOpenWith:
					if(doc != null)
						doc.OpenWith();
					break;
				case AppCommand.CmdFileReload:
					if(doc != null)
						Run(new MethodInvoker(doc.ReloadFile));
					break;
				case AppCommand.CmdFileSave:
					if(doc != null && doc.CanSave)
						Run(new MethodInvoker(doc.Save));
					break;
				case AppCommand.CmdFileSaveAs:
					if(doc != null && doc.CanSave)
						Run(new MethodInvoker(SaveAs));
					break;
				case AppCommand.CmdFileClose:
					if(doc != null)
						doc.CloseDockSite();
					break;
				case AppCommand.CmdFileShowFolder:
					if(doc != null && File.Exists(doc.FileName))
						Run(new MethodInvoker(doc.ShowInFolder));
					break;
				case AppCommand.CmdFileExit:
					AppHost.MainWindow.Close();
					break;
				case AppCommand.CmdViewProperties:
					AppHost.OpenToolWindow("Properties");
					break;
				case AppCommand.CmdViewErrorList:
					AppHost.OpenToolWindow("ErrorList");
					break;
				case AppCommand.CmdViewPlotManager:
					AppHost.OpenToolWindow("PlotManager");
					break;
				case AppCommand.CmdHelpDebugger:
					AppHost.LaunchDebugger();
					break;
				case AppCommand.CmdHelpAbout:
					using(AboutDialog dlg = new AboutDialog())
					{
						dlg.BuildAboutLayout(TextUtil.RemoveMnemonic(e.GetItem().Caption).Replace("...", ""));
					}
					break;
				default:
					if(id >= AppCommand.CmdFileRecent1 && id <= AppCommand.CmdFileRecent8)
						Open(null, id - AppCommand.CmdFileRecent1);
					break;
			}
			UpdateRecentFiles();
		}

		private void OnWindowActivated(object sender, EventArgs e)
		{
			UpdateRecentFiles();
		}

		#endregion

		#region Commands

		/// <summary>
		/// Opens a file by name, or the recent file at index when the name is null; failures are
		/// reported the way <see cref="AppHost.OpenRecentFile"/> reports them.
		/// </summary>
		private static void Open(string fileName, int index)
		{
			if(fileName == null)
			{
				AppHost.OpenRecentFile(index);
				return;
			}
			try
			{
				// A file the user picked goes to the recent list.
				DocumentForm.RecentListPending = true;
				AppHost.OpenFile(fileName);
			}
			catch(DocumentException ex)
			{
				AppHost.ShowError(ex.Message);
			}
			catch(TargetInvocationException ex)
			{
				AppHost.ShowError(ex.InnerException.Message);
			}
		}

		/// <summary>
		/// Asks for one of the registered editors and opens an untitled document in it; the
		/// editors start empty when their file does not exist.
		/// </summary>
		private static void NewDocument(string title)
		{
			FileTypeRegistry filters = AppHost.FileFilters;
			// One entry per editor type, although an editor may be registered for several filters.
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			System.Collections.ArrayList types = new System.Collections.ArrayList();
			for(int i = 0; i < filters.FileOpenFilterCount; i++)
			{
				EditorTypeInfo info = filters.GetFilter(i);
				if(!types.Contains(info.Type))
				{
					types.Add(info.Type);
					list.Add(info);
				}
			}
			object[] items = list.ToArray();
			EditorTypeInfo t;
			using(ListPickerDialog dlg = new ListPickerDialog())
			{
				dlg.DisplayMember = "EditorName";
				dlg.Text = TextUtil.RemoveMnemonic(title).Replace("...", "");
				t = dlg.ChooseItem(items, null) as EditorTypeInfo;
			}
			if(t == null)
				return;
			try
			{
				DocumentForm doc = t.CreateInstance() as DocumentForm;
				if(doc != null)
					doc.OpenFile("#X", true);
			}
			catch(TargetInvocationException ex)
			{
				AppHost.ShowError(ex.InnerException.Message);
			}
			catch(Exception ex)
			{
				AppHost.ShowError(ex.Message);
			}
		}

		private static void SaveAs()
		{
			AppHost.ActiveEditor.Save(true);
		}

		/// <summary>
		/// Runs a document operation and shows its failure instead of letting it end the program.
		/// </summary>
		private static void Run(MethodInvoker action)
		{
			try
			{
				action();
			}
			catch(Exception ex)
			{
				AppHost.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Shows the first entries of the recent file list as "&amp;1 name" commands and hides
		/// the unused ones.
		/// </summary>
		private void UpdateRecentFiles()
		{
			if(CommandSet == null)
				return;
			UserSettings settings = AppHost.UserSettings;
			int count = (settings != null) ? settings.RecentFiles.Count : 0;
			for(int i = 0; i < RecentCount; i++)
			{
				ActionItem cmd = CommandSet.GetItems()[(int)AppCommand.CmdFileRecent1 + i];
				if(i < count)
				{
					cmd.Caption = string.Format("&{0} {1}", i + 1, settings.RecentFiles[i]);
					cmd.Visible = true;
				}
				else
				{
					cmd.Visible = false;
				}
			}
		}

		#endregion
	}
}
