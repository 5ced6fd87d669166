using System;

using App.Lab.PowerSystems;
using MenuReaders.Lab.Forms;
using Workbench.Lab.ToolPanes;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// Commands of the "Qaz" context, the quick analyzer editor.
	/// </summary>
	internal class QazMenus : CommandHandler
	{
		/// <summary>
		/// Positional: the value indexes CommandSet.GetItems().
		/// </summary>
		enum QazCommand
		{
			RegisterAnalyzer,
		}

		private QuickAnalyzerDocument window;

		protected override void OnAttachWindow(ToolPane window)
		{
			base.OnAttachWindow(window);
			this.window = window as QuickAnalyzerDocument;
		}

		protected override void CommandExecute(CommandEventArgs e)
		{
			if (window != null && (QazCommand)e.GetItem().Index == QazCommand.RegisterAnalyzer)
			{
				window.RegisterAnalyzer();
			}
		}
	}
}
