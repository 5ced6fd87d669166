using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DocumentEditing;
using Dialogs;
using MenuReaders.Lab.Forms;
using Workbench.Lab.ToolPanes;
using WeifenLuo.WinFormsUI.Docking;

namespace Workbench.Lab
{
	/// <summary>
	/// The main window: menu, toolbar, dock panel and status bar. It tracks the active document
	/// and tool window for <see cref="AppHost"/> and keeps the window settings.
	/// </summary>
	public class MainForm : Form
	{
		private CommandToolBar toolBar;
		private StatusBar statusBar;
		private StatusBarPanel textPanel;
		private StatusBarPanel hintPanel;
		private DockPanel dockPanel;
		private MenuToolBarMerger activeCommandUI;
		private bool closing;
		private bool shown;

		public MainForm()
		{
			UserSettings settings = AppHost.UserSettings;

			SuspendLayout();
			Text = AppHost.AppTitle;
			Size = new Size(800, 600);

			dockPanel = new DockPanel();
			dockPanel.Dock = DockStyle.Fill;
			dockPanel.Theme = new Workbench.Lab.Docking.RelayerDockTheme();
			// Tabbed documents dock in the dock panel; windowed ones are child windows of the form.
			// Under Mono the dock panel hides the child window area (no window regions), so
			// documents stay tabbed there.
			IsMdiContainer = settings.DocumentLayout == DocumentLayout.Windowed
				&& !Win32Helper.IsRunningOnMono;
			dockPanel.DocumentStyle = IsMdiContainer ? DocumentStyle.SystemMdi : DocumentStyle.DockingWindow;
			dockPanel.ActiveContentChanged += new EventHandler(OnActiveContentChanged);
			dockPanel.ActiveDocumentChanged += new EventHandler(OnActiveDocumentChanged);

			toolBar = new CommandToolBar();
			toolBar.Dock = DockStyle.Top;
			toolBar.Visible = settings.ShowToolBar;

			textPanel = new StatusBarPanel();
			textPanel.AutoSize = StatusBarPanelAutoSize.Spring;
			hintPanel = new StatusBarPanel();
			hintPanel.AutoSize = StatusBarPanelAutoSize.Contents;
			statusBar = new StatusBar();
			statusBar.ShowPanels = true;
			statusBar.Panels.AddRange(new StatusBarPanel[] { textPanel, hintPanel });
			statusBar.Visible = settings.StatusBarVisible;

			// The fill control comes first so the bars dock at the edges before it.
			Controls.Add(dockPanel);
			Controls.Add(toolBar);
			Controls.Add(statusBar);

			// A size never saved (Size.Empty) leaves the default placement.
			if (settings.WindowSize != Size.Empty)
			{
				StartPosition = FormStartPosition.Manual;
				Location = settings.WindowLocation;
				Size = settings.WindowSize;
			}
			if (settings.WindowState == FormWindowState.Maximized)
				WindowState = FormWindowState.Maximized;
			ResumeLayout();
		}

		#region Members used by the workbench

		/// <summary>Gets the main toolbar.</summary>
		internal CommandToolBar ToolBar
		{
			get { return toolBar; }
		}

		/// <summary>Gets or sets the command UI whose buttons the main toolbar shows.</summary>
		internal MenuToolBarMerger ActiveCommandUI
		{
			get { return activeCommandUI; }
			set { activeCommandUI = value; }
		}

		/// <summary>Gets the active tool window.</summary>
		public ToolPane ActiveWindow
		{
			get { return AppHost.ActiveWindow; }
		}

		/// <summary>Gets whether the main window is closing.</summary>
		public bool IsClosing
		{
			get { return closing; }
		}

		/// <summary>Shows a text in the status bar.</summary>
		public void SetStatusText(string text)
		{
			textPanel.Text = text;
		}

		/// <summary>Shows a hint in the status bar.</summary>
		public void SetHintText(string text)
		{
			hintPanel.Text = text;
		}

		/// <summary>Gets the dock panel.</summary>
		public DockPanel DockPanel
		{
			get { return dockPanel; }
		}

		/// <summary>Gets whether child windows open maximized.</summary>
		public bool IsMdiChildMaximized()
		{
			return AppHost.UserSettings.MdiChildState == FormWindowState.Maximized;
		}

		/// <summary>Sets whether child windows open maximized.</summary>
		public void SetMdiChildMaximized(bool maximized)
		{
			AppHost.UserSettings.MdiChildState = maximized ? FormWindowState.Maximized : FormWindowState.Normal;
		}

		/// <summary>
		/// Called when a pane's dock state changes: a pane that leaves the view stops being the
		/// active one.
		/// </summary>
		public void OnPaneDockStateChanged(ToolPane pane, EventArgs e)
		{
			if (!pane.Visible && pane == AppHost.activeWindow)
				SetActiveWindow(null);
		}

		/// <summary>Gets the average character width of the window font.</summary>
		public int AverageCharWidth()
		{
			const string sample = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
			return (TextRenderer.MeasureText(sample, Font).Width + sample.Length / 2) / sample.Length;
		}

		#endregion

		#region Active window tracking

		static ToolPane PaneOf(object content)
		{
			ToolWindow window = content as ToolWindow;
			return window != null ? window.Creator : null;
		}

		void OnActiveContentChanged(object sender, EventArgs e)
		{
			SetActiveWindow(PaneOf(dockPanel.ActiveContent));
		}

		void OnActiveDocumentChanged(object sender, EventArgs e)
		{
			SetActiveEditor(PaneOf(dockPanel.ActiveDocument) as DocumentForm);
		}

		protected override void OnMdiChildActivate(EventArgs e)
		{
			base.OnMdiChildActivate(e);
			if (dockPanel.DocumentStyle == DocumentStyle.SystemMdi)
			{
				// A tool window shown as a child window leaves the last document active.
				ToolPane pane = PaneOf(ActiveMdiChild);
				if (pane == null || pane is DocumentForm)
					SetActiveEditor(pane as DocumentForm);
				SetActiveWindow(pane);
			}
		}

		internal void SetActiveWindow(ToolPane pane)
		{
			if (pane == AppHost.activeWindow)
				return;
			AppHost.activeWindow = pane;
			// A tool window's own command handlers follow it (a document's follow the main menu).
			if (pane != null && !(pane is DocumentForm) && pane.CommandUI != null)
				pane.CommandUI.ApplyCommands(pane);
			WindowEvents.RaiseWindowActivated(pane, EventArgs.Empty);
			if (pane != null)
				pane.RaiseActivated();
		}

		internal void SetActiveEditor(DocumentForm editor)
		{
			if (editor == AppHost.activeEditor)
				return;
			AppHost.activeEditor = editor;
			MenuToolBarMerger.UpdateMainMenu(this, editor);
			MenuToolBarMerger.UpdateToolBar(editor);
			SetStatusText(editor != null ? editor.StatusText : null);
			SetHintText(editor != null ? editor.HintText : null);
		}

		#endregion

		#region Start and shut down

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (!shown)
			{
				shown = true;
				AppHost.RaiseReady();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (e.Cancel)
				return;
			// Unsaved documents are asked about once here; the documents then close without
			// asking again because IsClosing is set.
			DocumentForm[] savable = AppHost.OpenEditors.GetSavableItems();
			if (savable.Length != 0)
			{
				using (FileCloseDialog dlg = new FileCloseDialog())
				{
					DialogResult result = dlg.ShowSavePrompt(savable);
					if (result == DialogResult.Cancel)
					{
						e.Cancel = true;
						return;
					}
					if (result == DialogResult.Yes)
					{
						bool[] selected = dlg.GetSelectedStates();
						for (int i = 0; i < savable.Length; i++)
						{
							// A save that did not happen (dialog cancelled) leaves Modified set and
							// stops the closing.
							if (selected[i])
								savable[i].Save();
							if (selected[i] && savable[i].Modified)
							{
								e.Cancel = true;
								return;
							}
						}
					}
				}
			}
			closing = true;
			StoreSettings();
			AppHost.RaiseShuttingDown();
		}

		/// <summary>
		/// Keeps the window placement in the user settings; the normal bounds are kept while the
		/// window is maximized or minimized.
		/// </summary>
		void StoreSettings()
		{
			UserSettings settings = AppHost.UserSettings;
			Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			settings.WindowLocation = bounds.Location;
			settings.WindowSize = bounds.Size;
			settings.WindowState = WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState;
			settings.StatusBarVisible = statusBar.Visible;
			settings.ShowToolBar = toolBar.Visible;
		}

		#endregion
	}
}
