using System;
using System.Collections;
using System.Windows.Forms;
using DocumentEditing;

namespace DorvaTix.Lab.Plots
{
	public partial class PlotManagerPanel
	{
		/// <summary>
		/// The check box is the plot's visibility.
		/// </summary>
		private void PlotList_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if(selectionUpdating || plotPane == null)
			{
				return;
			}
			Plot2DBase plot = plotList.Items[e.Index].Tag as Plot2DBase;
			bool visible = e.NewValue == CheckState.Checked;
			if(plot != null && plot.Visible != visible)
			{
				plot.Visible = visible;
				plotPane.Modified = true;
				// Rebuilding refreshes this list, so it waits until the check box has changed.
				// A formula plot switched on gets its code sections and is compiled.
				if(visible && plot.Programmable)
				{
					plotList.BeginInvoke(new MethodInvoker(plotPane.BuildShownCode));
				}
				else
				{
					plotList.BeginInvoke(new MethodInvoker(plotPane.RedrawPlot));
				}
			}
		}

		/// <summary>
		/// F2 renames the focused plot, Delete removes the selected ones.
		/// </summary>
		private void PlotList_KeyDown(object sender, KeyEventArgs e)
		{
			keyPressSuppressed = false;
			if(plotPane == null)
			{
				return;
			}
			if(e.KeyCode == Keys.F2 && plotList.FocusedItem != null)
			{
				plotList.FocusedItem.BeginEdit();
				keyPressSuppressed = true;
			}
			else if(e.KeyCode == Keys.Delete && !plotPane.EditorLocked && plotList.SelectedItems.Count > 0)
			{
				plotPane.DeleteSelection();
				keyPressSuppressed = true;
				Refresh();
			}
		}

		/// <summary>
		/// Follows the active plot group; other documents, or none, leave the list empty.
		/// </summary>
		private void WindowEvents_WindowActivated(object sender, EventArgs e)
		{
			if(sender is PlotGroupPane || sender is DocumentForm || sender == null)
			{
				if(plotPane != sender)
				{
					EventHandler follow = new EventHandler(PlotPane_SelectionChanged);
					if(plotPane != null)
					{
						plotPane.SelectionChanged -= follow;
					}
					plotPane = sender as PlotGroupPane;
					if(plotPane != null)
					{
						plotPane.SelectionChanged += follow;
					}
					Refresh();
				}
			}
		}

		/// <summary>
		/// A plot selected in the plot group (e.g. Next Plot) is selected in the list too.
		/// </summary>
		private void PlotPane_SelectionChanged(object sender, EventArgs e)
		{
			if(!selectionUpdating && sender == plotPane)
			{
				Refresh(true);
			}
		}

		public PlotGroupPane GetActivePlotGroup()
		{
			return plotPane;
		}

		/// <summary>
		/// Moves the selected plots one place later (1) or earlier (-1) in the drawing order;
		/// later plots are drawn over earlier ones.
		/// </summary>
		public void MoveItems(int direction)
		{
			if(plotPane != null && NavigateItems(direction))
			{
				selectionUpdating = true;
				plotList.MoveSelected(plotPane.PlotGroup.Plots, direction);
				selectionUpdating = false;
				plotPane.Modified = true;
				plotPane.PlotGroup.BuildOptions.CacheKey = null;
				plotPane.RedrawPlot();
			}
		}

		/// <summary>
		/// Lists the plots of the plot group: title, visibility check box and the group's
		/// selection. With selectionOnly, only the selection is brought up to date.
		/// </summary>
		public void Refresh(bool selectionOnly)
		{
			if(plotList == null || labelEditing)
			{
				return;
			}
			selectionUpdating = true;
			plotList.BeginUpdate();
			try
			{
				ArrayList plots = (plotPane != null && plotPane.PlotGroup != null) ? plotPane.PlotGroup.Plots : new ArrayList();
				if(!selectionOnly)
				{
					plotList.Items.Clear();
					foreach(Plot2DBase plot in plots)
					{
						ListViewItem item = new ListViewItem(plot.Title);
						item.Tag = plot;
						item.Checked = plot.Visible;
						plotList.Items.Add(item);
					}
				}
				object selection = plotPane != null ? plotPane.Selection : null;
				IList selected = selection as object[];
				foreach(ListViewItem item in plotList.Items)
				{
					item.Selected = item.Tag == selection || (selected != null && selected.Contains(item.Tag));
				}
			}
			finally
			{
				plotList.EndUpdate();
				selectionUpdating = false;
			}
		}
	}
}
