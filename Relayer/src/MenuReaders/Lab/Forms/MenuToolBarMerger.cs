/*
 * Gathers the menus, toolbar groups and handlers that matching command sets contribute for a
 * comma-separated list of context names. Each name string gets one cached merger in a static
 * table. SetActiveMerger chooses the app-wide merger that both static update methods read.
 * UpdateMainMenu builds a fresh main menu from the active merger plus the pane's merger, and
 * attaches the pane to that merger's handlers. UpdateToolBar refills a toolbar with the left-side
 * groups, then the right-side groups, with a separator between them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DocumentEditing;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;

namespace MenuReaders.Lab.Forms
{
	/// <summary>
	/// Collects the menus and toolbar buttons contributed by command sets and merges them into a host.
	/// </summary>
	internal class MenuToolBarMerger
	{
		/// <summary>
		/// Each array stays null when nothing was collected, so callers test for null rather than
		/// for zero length.
		/// </summary>
		private MainMenu[] mainMenus;
		private ContextMenu[] contextMenus;
		private ToolBarGroup[] toolBarGroups;
		private CommandHandler[] handlers;
		private static MenuToolBarMerger activeMerger;
		/// <summary>
		/// Keyed by the exact names string, so "a,b" and "b,a" give two separate mergers.
		/// </summary>
		private static Hashtable mergers = new Hashtable();

		internal bool HasToolBars
		{
			get { return toolBarGroups != null; }
		}

		/// <summary>
		/// The split does not trim, so "a, b" yields " b". Null gives no names and a merger whose
		/// arrays are all null.
		/// </summary>
		internal MenuToolBarMerger(string names)
			: this(names != null ? names.Split(new char[] { ',' }) : new string[0])
		{
		}

		internal MenuToolBarMerger(string[] names)
		{
			ArrayList mainMenuList = new ArrayList();
			ArrayList contextMenuList = new ArrayList();
			ArrayList toolBarList = new ArrayList();
			ArrayList handlerList = new ArrayList();

			// A provider that matches several names is visited once per name.
			for (int i = 0; i < names.Length; i++)
			{
				string name = names[i];
				foreach (ProviderTypeInfo provider in AppHost.CommandSets.InnerList.Values)
				{
					if (!provider.MatchesContext(name))
						continue;

					CommandHandler handler = provider.Provider;
					// A provider with no handler contributes nothing at all, not even menus.
					if (handler == null)
						continue;

					handlerList.Add(handler);
					CommandSet commandSet = handler.CommandSet;

					MainMenu mainMenu = commandSet.GetMainMenu(name);
					if (mainMenu != null)
						mainMenuList.Add(mainMenu);

					ArrayList bands = commandSet.FindToolBands(name);
					foreach (ToolBarGroup group in bands)
						toolBarList.Add(group);

					ContextMenu contextMenu = commandSet.GetContextMenu(name);
					if (contextMenu != null)
						contextMenuList.Add(contextMenu);
				}
			}

			if (handlerList.Count != 0)
			{
				handlers = new CommandHandler[handlerList.Count];
				handlerList.CopyTo(handlers);
			}
			if (mainMenuList.Count != 0)
			{
				mainMenus = new MainMenu[mainMenuList.Count];
				mainMenuList.CopyTo(mainMenus);
			}
			if (contextMenuList.Count != 0)
			{
				contextMenus = new ContextMenu[contextMenuList.Count];
				contextMenuList.CopyTo(contextMenus);
			}
			if (toolBarList.Count != 0)
			{
				toolBarGroups = new ToolBarGroup[toolBarList.Count];
				toolBarList.CopyTo(toolBarGroups);
			}
		}

		internal void MergeMainMenu(MainMenu dest)
		{
			if (mainMenus != null)
			{
				for (int i = 0; i < mainMenus.Length; i++)
					dest.MergeMenu(mainMenus[i]);
			}
		}

		internal void MergeContextMenu(ContextMenu dest)
		{
			if (contextMenus != null)
			{
				for (int i = 0; i < contextMenus.Length; i++)
					dest.MergeMenu(contextMenus[i]);
			}
		}

		/// <summary>
		/// Appends, in collection order, the buttons of every group on the given side.
		/// </summary>
		private void AddToolBarButtons(ImageRegistry host, ToolBarSide alignment)
		{
			if (toolBarGroups != null)
			{
				for (int i = 0; i < toolBarGroups.Length; i++)
				{
					ToolBarGroup group = toolBarGroups[i];
					if (group.Alignment == alignment)
						host.Buttons.AddRange((ToolBarButton[])group.Buttons);
				}
			}
		}

		/// <summary>
		/// A null pane or a DocumentForm uses the main window toolbar and also includes the active
		/// merger's items. Any other pane uses its own toolbar and only its own merger.
		/// </summary>
		internal static void UpdateToolBar(ToolPane tw)
		{
			MenuToolBarMerger commandUI = null;
			if (tw != null)
				commandUI = tw.CommandUI;

			DocumentForm document = tw as DocumentForm;
			bool isMain = document != null || tw == null;

			CommandToolBar toolBar;
			if (isMain)
				toolBar = AppHost.MainWindow.ToolBar;
			else
				toolBar = tw.commandToolBar;

			ImageRegistry host = toolBar.ToolBar;
			// The main toolbar is left as it is when the same command UI is already shown and the
			// toolbar has buttons.
			if (isMain && commandUI == AppHost.MainWindow.ActiveCommandUI && host.Buttons.Count != 0)
				return;

			host.Visible = false;
			host.ButtonsVisible = true;
			host.Buttons.Clear();
			// Clearing the buttons leaves the hosted child controls in place, so they are hidden
			// here.
			foreach (Control control in host.Controls)
				control.Visible = false;

			if (isMain)
			{
				// This invisible spacer counts as a button, so on the main toolbar rightStart is
				// always above zero.
				CommandButton spacer = new CommandButton();
				spacer.Style = ToolBarButtonStyle.DropDownButton;
				spacer.Visible = false;
				spacer.Text = "-";
				host.Buttons.Add(spacer);
				activeMerger.AddToolBarButtons(host, ToolBarSide.Left);
			}
			if (commandUI != null)
				commandUI.AddToolBarButtons(host, ToolBarSide.Left);

			// Example: the spacer plus 3 left buttons gives rightStart 4. If 2 right buttons
			// follow and button 3 is not a separator, a separator is inserted at index 4.
			int rightStart = host.Buttons.Count;
			if (commandUI != null)
				commandUI.AddToolBarButtons(host, ToolBarSide.Right);
			if (isMain)
			{
				activeMerger.AddToolBarButtons(host, ToolBarSide.Right);
				AppHost.MainWindow.ActiveCommandUI = commandUI;
			}

			if (host.Buttons.Count > rightStart && rightStart > 0 && host.Buttons[rightStart - 1].Style != ToolBarButtonStyle.Separator)
			{
				CommandButton separator = new CommandButton();
				separator.Style = ToolBarButtonStyle.Separator;
				host.Buttons.Insert(rightStart, separator);
			}

			host.Visible = true;
			host.ButtonsVisible = false;
			toolBar.LayoutToolBar();
		}

		internal static void UpdateMainMenu(Form host, ToolPane tw)
		{
			// A new menu is built on every call, with the active merger's items first and then the
			// pane's.
			MainMenu menu = new MainMenu();
			activeMerger.MergeMainMenu(menu);
			if (tw != null)
			{
				MenuToolBarMerger commandUI = tw.CommandUI;
				if (commandUI != null)
				{
					commandUI.MergeMainMenu(menu);
					commandUI.ApplyCommands(tw);
				}
			}

			MainMenu oldMenu = host.Menu;
			host.Menu = menu;
			// Mono lays out the bar of a replaced menu only when the form had no menu before, and
			// not while the old menu is still handling the click or key that led here.
			if (WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono && host.IsHandleCreated)
			{
				// The deferred reassignment is skipped if the form's menu was replaced again in
				// the meantime.
				host.BeginInvoke(new MethodInvoker(delegate
				{
					if (host.Menu == menu)
					{
						host.Menu = null;
						host.Menu = menu;
					}
				}));
			}
			// The old menu is disposed only after the new one has been assigned to the form.
			if (oldMenu != null)
				oldMenu.Dispose();
		}

		internal void ApplyCommands(ToolPane tw)
		{
			if (handlers != null)
			{
				for (int i = 0; i < handlers.Length; i++)
					handlers[i].AttachWindow(tw);
			}
		}

		/// <summary>
		/// A null names string returns null. Any other string is built into a merger on first
		/// request and reused after that.
		/// </summary>
		internal static MenuToolBarMerger GetMerger(string names)
		{
			if (names == null)
				return null;

			MenuToolBarMerger merger = mergers[names] as MenuToolBarMerger;
			if (merger == null)
			{
				merger = new MenuToolBarMerger(names);
				mergers.Add(names, merger);
			}
			return merger;
		}

		internal static void SetActiveMerger(string name)
		{
			activeMerger = GetMerger(name);
		}
	}
}
