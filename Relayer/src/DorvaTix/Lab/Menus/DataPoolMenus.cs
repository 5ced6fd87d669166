using System;
using System.Windows.Forms;

using App.Lab.PowerSystems;
using MenuReaders.Lab.Forms;
using Workbench.Lab.ToolPanes;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// Commands of the data series editor (set "DataPool"): they drive the attached
	/// <see cref="SeriesDocument"/>, whose methods check the selection themselves.
	/// </summary>
	internal class DataPoolMenus : CommandHandler
	{
		#region Member definitions

		/// <summary>
		/// Command ids. Positional: the value indexes CommandSet.GetItems(), so the order must
		/// match the Command elements of the set. The sort commands follow the column order of
		/// the series list (name, reference, type, length, order, description).
		/// </summary>
		enum DataPoolCommand
		{
			CmdSeriesNew,
			CmdSeriesRename,
			CmdSeriesDelete,
			CmdSeriesDuplicate,
			CmdSeriesMoveTo,
			CmdSeriesCopyTo,
			CmdSeriesMoveUp,
			CmdSeriesMoveDown,
			CmdSeriesDefaultRef,
			CmdSortName,
			CmdSortReference,
			CmdSortType,
			CmdSortLength,
			CmdSortOrder,
			CmdSortDescription,
			CmdViewRows,
			CmdViewColumns,
			CmdPlotSeries,
			CmdPlotFamily,
			CmdDataAnalysis,
			CmdDataExtractRows,
			CmdPlotRows,
		}

		#endregion

		#region Fields

		/// <summary>
		/// The attached series editor, or null when another pane is active.
		/// </summary>
		private SeriesDocument doc;

		#endregion

		#region Message handlers

		protected override void OnAttachWindow(ToolPane window)
		{
			base.OnAttachWindow(window);
			if(doc != null)
				doc.Sorted -= new EventHandler(OnViewChanged);
			doc = window as SeriesDocument;
			if(doc != null)
				doc.Sorted += new EventHandler(OnViewChanged);
			UpdateChecks();
		}

		protected override void CommandExecute(CommandEventArgs e)
		{
			if(doc == null)
				return;
			DataPoolCommand id = (DataPoolCommand)e.GetItem().Index;
			switch(id)
			{
				case DataPoolCommand.CmdSeriesNew:
					using(NewSeriesDialog dlg = new NewSeriesDialog(null, 0))
					{
						if(dlg.ShowDialog() == DialogResult.OK)
							doc.CreateSeries(dlg.Length, dlg.GetParameters());
					}
					break;
				case DataPoolCommand.CmdSeriesRename:
					doc.BeginRename();
					break;
				case DataPoolCommand.CmdSeriesDelete:
					doc.DeleteSelectedSeries();
					break;
				case DataPoolCommand.CmdSeriesDuplicate:
					doc.DuplicateSelection();
					break;
				case DataPoolCommand.CmdSeriesMoveTo:
					doc.MoveOrCopySeries(true);
					break;
				case DataPoolCommand.CmdSeriesCopyTo:
					doc.MoveOrCopySeries(false);
					break;
				case DataPoolCommand.CmdSeriesMoveUp:
					doc.MoveSelection(-1);
					break;
				case DataPoolCommand.CmdSeriesMoveDown:
					doc.MoveSelection(1);
					break;
				case DataPoolCommand.CmdSeriesDefaultRef:
					doc.SetDefaultReference();
					break;
				case DataPoolCommand.CmdViewRows:
					doc.ShowRows = !doc.ShowRows;
					break;
				case DataPoolCommand.CmdViewColumns:
					doc.ShowColumns = !doc.ShowColumns;
					break;
				case DataPoolCommand.CmdPlotSeries:
					doc.PlotSelectedSeries(null, false);
					break;
				case DataPoolCommand.CmdPlotFamily:
					doc.PlotSelectedSeries(null, true);
					break;
				case DataPoolCommand.CmdDataAnalysis:
					doc.ShowAnalysis();
					break;
				case DataPoolCommand.CmdDataExtractRows:
					doc.ExtractRows();
					break;
				case DataPoolCommand.CmdPlotRows:
					doc.PlotExtracted(null);
					break;
				default:
					// CmdSortName .. CmdSortDescription give the list column index.
					doc.SortByColumn(id - DataPoolCommand.CmdSortName);
					break;
			}
			UpdateChecks();
		}

		private void OnViewChanged(object sender, EventArgs e)
		{
			UpdateChecks();
		}

		/// <summary>
		/// Marks the sorted column and the shown grid parts of the attached editor.
		/// </summary>
		private void UpdateChecks()
		{
			ActionItem[] items = CommandSet.GetItems();
			int sorted = (doc != null) ? doc.SortedColumn : -1;
			for(DataPoolCommand c = DataPoolCommand.CmdSortName; c <= DataPoolCommand.CmdSortDescription; c++)
				items[(int)c].Checked = (c - DataPoolCommand.CmdSortName) == sorted;
			items[(int)DataPoolCommand.CmdViewRows].Checked = doc != null && doc.ShowRows;
			items[(int)DataPoolCommand.CmdViewColumns].Checked = doc != null && doc.ShowColumns;
		}

		#endregion
	}
}
