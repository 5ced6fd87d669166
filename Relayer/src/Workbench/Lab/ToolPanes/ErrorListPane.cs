using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using DocumentEditing;
using MenuReaders.Lab.Forms;

namespace Workbench.Lab.ToolPanes
{
	#region Events

	/// <summary>Occurs when the active document window/pane changes.</summary>
	public sealed class WindowEvents
	{
		/// <summary>Occurs when the active window changes.</summary>
		public static event EventHandler WindowActivated;

		/// <summary>
		/// Holds only static members, so instances are never created.
		/// </summary>
		private WindowEvents() {}

		/// <summary>
		/// Raises the static WindowActivated event; does nothing when no handler is attached.
		/// </summary>
		internal static void RaiseWindowActivated(object sender, EventArgs e)
		{
			if (WindowActivated != null)
			{
				WindowActivated(sender, e);
			}
		}
	}

	#endregion

	#region ErrorListPane Class

	/// <summary>Represents a pane used to display a list of build errors.</summary>
	public partial class ErrorListPane : ToolPane
	{
		#region Fields

		private string titleFormat;
		private CompilerErrorCollection errors;
		private ListView errorView;
		private ColumnHeader columnDescription;
		private ColumnHeader columnFile;
		private ColumnHeader columnLocation;
		private ColumnHeader columnIcon;

		#endregion

		#region Methods

		/// <summary>Called to create a stub DockContent-derived object for this tool window.</summary>
		protected override void OnCreateStub(DockContent dockSite)
		{
			base.OnCreateStub(dockSite);

			dockSite.Text = Strings.GetString("ErrList.Title");
			// The icon is loaded from an embedded resource that sits next to the ErrorListPane
			// type.
			dockSite.Icon = new Icon(typeof(ErrorListPane), "errlist.ico");
			dockSite.ShowHint = DockState.DockBottomAutoHide;
			// Closing only hides the pane, so the same instance and its list are reused when it is
			// shown again.
			dockSite.HideOnClose = true;
		}

		/// <summary>Called to create the actual VS.NET-style docking window.</summary>
		protected override void OnCreateControls(DockContent dockSite)
		{
			base.OnCreateControls(dockSite);

			ImageList imageIcons = new ImageList();
			errorView = new ListView();
			columnIcon = new ColumnHeader();
			columnDescription = new ColumnHeader();
			columnFile = new ColumnHeader();
			columnLocation = new ColumnHeader();
			
			#region ImageList.Images

			// The image order matters: index 0 is the error icon and index 1 is the warning icon,
			// matching the ImageIndex set in Build.
			imageIcons.ColorDepth = ColorDepth.Depth32Bit;
			imageIcons.ImageSize = new Size(11, 11);
			imageIcons.TransparentColor = Color.Magenta;
			imageIcons.Images.Add(System.Drawing.SystemIcons.Error);
			imageIcons.Images.Add(System.Drawing.SystemIcons.Exclamation);

			#endregion
			
			#region ListView.*

			errorView.BorderStyle = BorderStyle.None;
			// The order of these columns sets the SubItems index that Build writes each field to.
			errorView.Columns.AddRange(new ColumnHeader[4] { columnIcon, columnDescription, columnFile, columnLocation });
			errorView.Dock = DockStyle.Fill;
			errorView.FullRowSelect = true;
			errorView.GridLines = true;
			errorView.MultiSelect = false;
			errorView.SmallImageList = imageIcons;
			errorView.TabIndex = 0;
			errorView.View = View.Details;
			errorView.ItemActivate += errorView_ItemActivate;
			errorView.ColumnClick += errorView_ColumnClick;

			#endregion
			
			#region ColumnHeader.*

			// The icon and description headers start blank; Build puts the error summary into the
			// description header.
			columnIcon.Text = null;
			columnIcon.Width = 20;
			columnDescription.Text = null;
			columnDescription.Width = 262;
			columnFile.Text = Strings.GetString("ErrList.lvcFile");
			columnFile.Width = 138;
			columnLocation.Text = Strings.GetString("ErrList.lvcLoc");
			columnLocation.Width = 73;

			#endregion

			dockSite.Controls.Add(errorView);

			titleFormat = Strings.GetString("ErrList.LongTitle");
			// Loads the errors of whichever window is already active, because the activation event
			// below only reports later changes.
			Reset(AppHost.ActiveWindow, EventArgs.Empty);

			DocumentEvents.DocumentBuildCompleted += new EventHandler(DocumentEvents_DocumentBuildCompleted);
			// Subscribes to a static event, so this handler keeps the pane reachable until it is
			// removed.
			WindowEvents.WindowActivated += new EventHandler(Reset);
		}

		/// <summary>Overridden. See <see cref="Form.OnClosed"/>.</summary>
		protected override void OnClosed(EventArgs e)
		{
			// Disposes the image list here because the list view does not dispose it.
			if (this.errorView != null && this.errorView.SmallImageList != null)
			{
				this.errorView.SmallImageList.Dispose();
			}
			base.OnClosed(e);
		}

		/// <summary>Overridden. See <see cref="DockContent.OnDockStateChanged"/>.</summary>
		protected override void OnDockStateChanged(EventArgs e)
		{
			base.OnDockStateChanged(e);
			// Column widths are recomputed because the docked size changes with the dock state.
			NativeMethods.AutoResizeColumnWidths(this.errorView);
		}

		/// <summary>Overridden. Refreshes the pane and reloads the errors of the active window.</summary>
		public override void Refresh()
		{
			base.Refresh();
			Reset(AppHost.ActiveWindow, EventArgs.Empty);
		}

		/// <summary>Resets this error list pane using the given document window.</summary>
		/// <param name="document">The source document window.</param>
		/// <param name="bShowWindow">True to also show the tool window; otherwise, false.</param>
		private void Build(CodeDocumentPane document, bool bShowWindow)
		{
			// Reset state
			errorDocument = document;
			errorView.Items.Clear();
			columnDescription.Text = null;
			if (document != null)
			{
				// Attempt to cache compiler errors for given document window pane
				BuildFileWriter writer = document.Document;
				BuildOptions options = writer != null ? writer.BuildOptions : null;
				// Cleared first so that a document without build options does not leave the
				// previous document's errors cached.
				this.errors = null;
				if (options != null)
				{
					this.errors = options.Errors;
				}
				if (this.errors != null)
				{
					// Add one error list item for each compiler error
					errorView.BeginUpdate();
					foreach (CompilerError ce in this.errors)
					{
						// One empty string per column, so every SubItems index used below exists
						// before it is written.
						ListViewItem lvi = new ListViewItem(new string[this.errorView.Columns.Count]);
						lvi.ImageIndex = (ce.IsWarning ? 1 : 0);
						lvi.Tag = ce;
						lvi.SubItems[columnDescription.Index].Text = ce.ErrorText;
						lvi.SubItems[columnFile.Index].Text = ce.FileName;
						// Shown as "line, column"; for example, line 12, column 5 gives "12, 5".
						lvi.SubItems[columnLocation.Index].Text = string.Format("{0}, {1}", ce.Line, ce.Column);
						this.errorView.Items.Add(lvi);
					}
					errorView.EndUpdate();

					// Show a summary as counted above
					if (this.errors.Count > 0)
					{
						// titleFormat takes {0} as the short file name and {1} as the error count,
						// for example "Form1.cs" with 3 errors.
						columnDescription.Text = string.Format(titleFormat, document.ShortFileName, this.errors.Count);
						// The pane is brought forward only when the caller asks for it and at
						// least one error exists.
						if (bShowWindow)
						{
							// Focus this error list window only if new errors are discovered
							Show();
							errorView.Focus();
						}
					}
				}
			}
		}

		private void errorView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Get previous comparer, if any
			ListViewItemComparerBase comparer = errorView.ListViewItemSorter as ListViewItemComparerBase;
			// Clicking the column that is already sorted flips the direction; clicking any other
			// column starts a fresh sort on that column.
			if (comparer != null && comparer.Column == e.Column)
			{
				// Reverse the traversal direction
				comparer.ToggleSortDirection();
			}
			else
			{
				// Create new comparer for the column clicked
				errorView.ListViewItemSorter = new ColumnSortComparer(e.Column);
			}
			errorView.Sort();
		}

		private void DocumentEvents_DocumentBuildCompleted(object sender, EventArgs e)
		{
			CodeDocumentPane w = sender as CodeDocumentPane;
			if (w != null)
			{
				// The summary pop-up is shown before the list is rebuilt and the pane is focused.
				ShowErrorSummary(w.Document);
				Build(w, true);
			}
		}

		private static void ShowErrorSummary(BuildFileWriter dwc)
		{
			if (dwc != null)
			{
				BuildOptions options = dwc.BuildOptions;
				if (options != null && !options.BuildSucceeded && options.Errors != null)
				{
					int count = 0;
					string lastFile = null;
					StringBuilder sb = new StringBuilder(4096);
					sb.Append(Strings.GetString("Error.Compile"));
					sb.Append("\n");
					foreach (CompilerError ce in options.Errors)
					{
						// A file header is written only when the file name changes, so errors from
						// the same file that are not adjacent repeat the header.
						if (lastFile != ce.FileName)
						{
							lastFile = ce.FileName;
							sb.AppendFormat("\n{0}:", lastFile);
						}
						sb.AppendFormat("\n (L{0}, C{1}): {2}", ce.Line, ce.Column, ce.ErrorText);
						// The loop stops after 10 entries, so the pop-up never lists more than 10
						// errors.
						if (++count > 9)
						{
							break;
						}
					}
					// An empty error collection produces no pop-up, even when the build failed.
					if (count > 0)
					{
						AppHost.ShowError(sb.ToString());
					}
				}
			}
		}

		#endregion
	}

	#endregion
}
