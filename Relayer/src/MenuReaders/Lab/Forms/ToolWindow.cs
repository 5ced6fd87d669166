using System;
using System.Linq;
using System.Windows.Forms;
using DocumentEditing;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;
using WeifenLuo.WinFormsUI.Docking;

namespace MenuReaders.Lab.Forms {
	/// <summary>
	/// Tool window that can dock in the main dock panel, float, or open as a maximised or normal
	/// child window of the main form.
	/// </summary>
	public class ToolWindow : DockContent {
		private ToolPane creator;

		internal ToolWindow(ToolPane creator) {
			this.creator = creator;
			base.KeyPreview = true;
			if(this.creator.DrawFrame) {
				base.SetStyle(ControlStyles.ResizeRedraw, true);
			}
		}

		/// <summary>
		/// Activates the window; under Mono, where the dock panel tracks no focus, it also becomes
		/// the active window.
		/// </summary>
		public new void Activate() {
			base.Activate();
			if(Win32Helper.IsRunningOnMono) {
				MonoActivation.Activate(this);
			}
		}

		internal ToolPane Creator {
			get {
				return this.creator;
			}
		}

		/// <summary>
		/// Hides instead of closing when HideOnClose is set, so the window and its creator survive
		/// for reuse.
		/// </summary>
		public new void Close() {
			if(base.HideOnClose) {
				base.Hide();
			}
			else {
				base.Close();
			}
		}

		/// <summary>
		/// Always closes, ignoring HideOnClose.
		/// </summary>
		internal void CloseForm() {
			base.Close();
		}

		internal void ShowDocked() {
			DockPanel dockPanel = AppHost.MainWindow.DockPanel;
			// With system child-window document style, document windows (or new ones hinted as
			// documents) are shown as child windows rather than dock panel content.
			if(dockPanel.DocumentStyle == DocumentStyle.SystemMdi &&
			   (base.DockState == DockState.Document ||
				base.DockState == DockState.Unknown && base.ShowHint == DockState.Document)) {
				this.ShowAsMdiChild();
			}
			else {
				// Under Mono an auto-hidden window has no strip to slide out from, so it docks at
				// that side instead.
				if(Win32Helper.IsRunningOnMono && DockHelper.IsDockStateAutoHide(base.ShowHint)) {
					base.ShowHint = DockHelper.ToggleAutoHideState(base.ShowHint);
				}
				base.Show(dockPanel);
			}
			base.Select();
			if(Win32Helper.IsRunningOnMono) {
				MonoActivation.Activate(this);
			}
		}

		/// <summary>
		/// Under Mono the dock panel tracks no focus (it has no window hooks there), so its
		/// ActiveContent never changes. Instead a window becomes the active one when it is shown,
		/// activated or clicked, and when a document closes, the document the dock panel shows
		/// next, or none.
		/// </summary>
		private sealed class MonoActivation : IMessageFilter {
			private static MonoActivation filter;

			internal static void Activate(ToolWindow window) {
				if(filter == null) {
					filter = new MonoActivation();
					Application.AddMessageFilter(filter);
					AppHost.MainWindow.DockPanel.ContentRemoved += ContentRemoved;
				}
				if(window.creator != null && AppHost.MainWindow != null) {
					// A document window is also the active document (the dock panel's
					// ActiveDocumentChanged does not follow tab clicks there either).
					if(window.creator is DocumentForm) {
						AppHost.MainWindow.SetActiveEditor((DocumentForm)window.creator);
					}
					AppHost.MainWindow.SetActiveWindow(window.creator);
				}
			}

			private static void ContentRemoved(object sender, DockContentEventArgs e) {
				if(e.Content.DockHandler.ShowHint == DockState.Document) {
					ToolWindow shown = ((DockPanel)sender).Documents.OfType<ToolWindow>().FirstOrDefault(d => d.Pane != null && d.Pane.ActiveContent == d);
					if(shown != null) {
						Activate(shown);
					}
					else {
						AppHost.MainWindow.SetActiveEditor(null);
						AppHost.MainWindow.SetActiveWindow(null);
					}
				}
			}

			public bool PreFilterMessage(ref Message m) {
				// WM_NCLBUTTONDBLCLK on a floating window's title: Mono's own title bar keeps it
				// from the dock panel, which would dock the window back.
				FloatWindow floating = m.Msg == 0xA3 ? Control.FromHandle(m.HWnd) as FloatWindow : null;
				if(floating != null) {
					DockPane[] panes = new DockPane[floating.NestedPanes.Count];
					floating.NestedPanes.CopyTo(panes, 0);
					foreach(DockPane pane in panes) {
						pane.RestoreToPanel();
					}
					return true;
				}
				// WM_LBUTTONDOWN, WM_LBUTTONUP, WM_RBUTTONDOWN, WM_MBUTTONDOWN; a click on a pane's
				// tab or caption activates the pane's window once the click has chosen it.
				if(m.Msg == 0x201 || m.Msg == 0x202 || m.Msg == 0x204 || m.Msg == 0x207) {
					Control c = Control.FromHandle(m.HWnd);
					while(c != null && !(c is ToolWindow) && !(c is DockPane)) {
						c = c.Parent;
					}
					ToolWindow w = c is DockPane ? ((DockPane)c).ActiveContent as ToolWindow : c as ToolWindow;
					if(w != null) {
						Activate(w);
					}
				}
				return false;
			}
		}

		private void ShowAsMdiChild() {
			MainForm mainForm = AppHost.MainWindow;
			bool maximized = mainForm.IsMdiChildMaximized();
			mainForm.SetMdiChildMaximized(maximized);
			// The maximised state is shared across child windows, so the new one follows it.
			base.WindowState = maximized ? FormWindowState.Maximized : FormWindowState.Normal;
			base.MdiParent = mainForm;
			base.Show();
			// Raised by hand because showing as a child window does not go through the dock panel.
			this.OnDockStateChanged(EventArgs.Empty);
		}

		internal void FloatWindow() {
			if(base.Visible) {
				base.Hide();
			}
			// Detaches from the dock panel before the creator builds a new host window, which is
			// then shown as a child window.
			base.DockState = DockState.Unknown;
			base.DockPanel = null;
			base.TopLevel = true;
			ToolWindow newWindow = this.Creator.RecreateDockSite();
			newWindow.ShowAsMdiChild();
		}

		internal void ShowInDockPanel(DockPanel dk, DockState ds) {
			base.Hide();
			base.MdiParent = null;
			base.Show(dk, ds);
			this.OnDockStateChanged(EventArgs.Empty);
		}

		protected override void OnClosed(EventArgs e) {
			// Drops the creator reference so a closed window does not keep its pane alive.
			this.creator = null;
			base.OnClosed(e);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			// Escape moves focus back to the current document, unless this window's creator is
			// itself a document form.
			if(e.KeyCode == Keys.Escape) {
				DocumentForm creatorForm = this.creator as DocumentForm;
				DocumentForm activeEditor = AppHost.ActiveEditor;
				if(creatorForm == null && activeEditor != null) {
					activeEditor.ShowAndActivate();
				}
			}
		}

		protected override void WndProc(ref Message m) {
			// 274 is WM_SYSCOMMAND; the low four bits of WParam are masked off as the system
			// command codes require.
			if(m.Msg == 274 && base.IsMdiChild) {
				int command = (int)(m.WParam) & 65520;
				// 61488 is SC_MAXIMIZE; 61728 (SC_RESTORE) and 61472 (SC_MINIMIZE) clear the
				// shared maximised state.
				if(command == 61488) {
					AppHost.MainWindow.SetMdiChildMaximized(true);
				}
				else if(command == 61728 || command == 61472) {
					AppHost.MainWindow.SetMdiChildMaximized(false);
				}
			}
			base.WndProc(ref m);
		}
	}
}
