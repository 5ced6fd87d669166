using System;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using DocumentEditing;

namespace Workbench.Lab.ToolPanes
{
	/// <summary>The rest of <see cref="ErrorListPane"/>: following the active window and going to an error.</summary>
	public partial class ErrorListPane
	{
		/// <summary>The code document whose errors are listed.</summary>
		private CodeDocumentPane errorDocument;

		/// <summary>
		/// Rebuilds the list for the window passed as sender (a code document lists its errors, any
		/// other document clears it). Activating a tool pane (this list among them) or no window
		/// keeps the list as long as its document is open.
		/// </summary>
		private void Reset(object sender, EventArgs e)
		{
			if (!(sender is DocumentForm) && errorDocument != null && errorDocument.GetToolControl() != null)
			{
				return;
			}
			Build(sender as CodeDocumentPane, false);
		}

		/// <summary>Goes to the line of the activated error in its code document.</summary>
		private void errorView_ItemActivate(object sender, EventArgs e)
		{
			if (errorView.SelectedItems.Count == 0 || errorDocument == null || errorDocument.GetToolControl() == null)
			{
				return;
			}
			CompilerError ce = errorView.SelectedItems[0].Tag as CompilerError;
			if (ce != null)
			{
				errorDocument.ShowAndActivate();
				// A fragment's errors carry the fragment's name as file name and count lines within it.
				if (!errorDocument.SelectFragment(ce.FileName) || errorDocument.TextControl == null)
				{
					return;
				}
				// Focused first: taking the focus may move the caret. CompilerError lines and columns
				// count from 1, the editor's from 0.
				errorDocument.TextControl.Focus();
				errorDocument.TextControl.GoToPosition(Math.Max(ce.Line - 1, 0), Math.Max(ce.Column - 1, 0));
			}
		}
	}
}
