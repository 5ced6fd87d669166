/*
 * A dockable tool pane that lists the plots of the active plot editor, each with a check box and
 * an editable label. Selecting items sends their Tag objects to the editor through SetSelection,
 * and a flag makes the handler ignore any selection event raised while that call runs. Finishing a
 * label edit writes the new text into the plot's Title. While the pane is visible it subscribes to
 * the document tool-pane-deactivated event and refreshes on it; it unsubscribes when hidden or
 * disposed. The editor is read again each time the pane becomes visible. OnCreateControls builds
 * plotList and wires its handlers, so it must run before anything that uses the list.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;
using MenuReaders.Lab.Forms;

namespace DorvaTix.Lab.Plots
{
	public partial class PlotManagerPanel : ToolPane
	{

		private PlotGroupPane plotPane;
		private ImageList images;
		/// <summary>
		/// True while the selection is being pushed to the editor; re-entrant selection events are
		/// ignored during that time.
		/// </summary>
		private bool selectionUpdating;
		/// <summary>
		/// True from the start of an in-place rename until it ends, whether committed or cancelled;
		/// exposed as IsEditing.
		/// </summary>
		private bool labelEditing;
		/// <summary>
		/// When true, PlotList_KeyPress marks each key press as handled, so the list ignores it.
		/// </summary>
		private bool keyPressSuppressed;
		private ReorderableListView plotList;

		protected override void Dispose(bool disposing)
		{
			if(disposing) 
			{
				if(images != null)
					images.Dispose();
				// Detaches both subscriptions so neither handler runs against a disposed pane.
				HookDocumentEvents(false);
				WindowEvents.WindowActivated -= new EventHandler(WindowEvents_WindowActivated);
			}

			base.Dispose (disposing);
		}

		public override ToolPane ContextFeedbackProvider 
		{
			get {return plotPane;}
		}

		private void PlotList_KeyPress(object sender, KeyPressEventArgs e) 
		{
			if(keyPressSuppressed){
				e.Handled = true;
			}
		}
		
		private void PlotList_BeforeLabelEdit(object sender, LabelEditEventArgs e) 
		{
			if(!e.CancelEdit){
				labelEditing = true;
			}
		}

		private void PlotList_AfterLabelEdit(object sender, LabelEditEventArgs e) 
		{
			// A null label means the edit left the text unchanged, so Title is written only for a
			// real new label. The cast expects each item's Tag to be a Plot2DBase.
			if(!e.CancelEdit && e.Label != null){
				(plotList.Items[e.Item].Tag as Plot2DBase).Title = e.Label;
			}
			// Cleared even when the edit is cancelled.
			labelEditing = false;
		}

		private void PlotList_SizeChanged(object sender, EventArgs e) 
		{
			// Keeps the single column as wide as the list minus a vertical scroll bar and one
			// pixel; for example, a 200-pixel list with a 17-pixel scroll bar gives 182.
			plotList.Columns[0].Width = plotList.Width - SystemInformation.VerticalScrollBarWidth - 1;
		}
		private void PlotList_SelectedIndexChanged(object sender, EventArgs e) 
		{
			if(!selectionUpdating && plotPane != null){
				selectionUpdating = true;
				// The array is sized to the selection count, and each selected item's Tag fills
				// one slot in list order.
				object[] oa = new object[plotList.SelectedItems.Count];
				int i = 0;
				foreach (ListViewItem lvi in plotList.SelectedItems)
				{
					oa[i++] = lvi.Tag;
				}
				plotPane.SetSelection(oa);
				selectionUpdating = false;
				// Raised after the flag is cleared, so listeners see the finished selection.
				OnSelectionChanged(e);
			}
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if(Visible){
				// If the active editor is not a PlotGroupPane, plotPane becomes null and selection
				// forwarding stops.
				plotPane = AppHost.ActiveEditor as PlotGroupPane;
				HookDocumentEvents(true);
				Refresh();
			}else
				HookDocumentEvents(false);
		}

		protected override void OnCreateStub(DockContent dockSite) 
		{
			base.OnCreateStub(dockSite);
			dockSite.Icon = new Icon(typeof(PlotManagerPanel), "plotmgr.ico");
			dockSite.ShowHint = DockState.DockRight;
			dockSite.HideOnClose = true;
			dockSite.Text = PlotStrings.GetString("Label.PlotMgr");
		}

		protected override void OnCreateControls(DockContent dockSite)
		{
			base.OnCreateControls(dockSite);
			plotList = new ReorderableListView(false);
			plotList.BorderStyle = BorderStyle.None;
			plotList.CheckBoxes = true;
			plotList.Dock = DockStyle.Fill;
			plotList.HeaderStyle = ColumnHeaderStyle.None;
			plotList.LabelEdit = true;
			plotList.TabIndex = 0;
			plotList.View = View.Details;
			plotList.AfterLabelEdit += new LabelEditEventHandler(PlotList_AfterLabelEdit);
			plotList.BeforeLabelEdit += new LabelEditEventHandler(PlotList_BeforeLabelEdit);
			plotList.ItemCheck += new ItemCheckEventHandler(PlotList_ItemCheck);
			plotList.SelectedIndexChanged += new EventHandler(PlotList_SelectedIndexChanged);
			plotList.SizeChanged += new EventHandler(PlotList_SizeChanged);
			plotList.KeyDown += new KeyEventHandler(PlotList_KeyDown);
			plotList.KeyPress += new KeyPressEventHandler(PlotList_KeyPress);
			dockSite.Controls.Add(plotList);
			plotList.Columns.Add(null, 200, HorizontalAlignment.Left);
			images = new ImageList();
			images.ColorDepth = ColorDepth.Depth24Bit;
			images.TransparentColor = Color.Transparent;
			InitCommandSets("PlotMgr");
			WindowEvents.WindowActivated += new EventHandler(WindowEvents_WindowActivated);
		}

		protected override void OnDockStateChanged(EventArgs e)
		{
			base.OnDockStateChanged (e);
			NativeMethods.SetExplorerTheme(plotList);
		}

		private void HookDocumentEvents(bool add)
		{
			// A fresh delegate still works for removal, because delegate equality compares target
			// and method.
			EventHandler d = new EventHandler(DocumentEvents_ToolPaneDeactivated);
			if(add)
				DocumentEditing.DocumentEvents.ToolPaneDeactivated += d;
			else
				DocumentEditing.DocumentEvents.ToolPaneDeactivated -= d;
		}

		private void DocumentEvents_ToolPaneDeactivated(object sender, EventArgs e) 
		{
			Refresh();
		}

		public PlotGroupPane PlotEditor 
		{get {return plotPane;}}

		public override void Refresh() 
		{
			Refresh(false);
		}

		protected override ContextMenu ContextMenu
		{
			get {return plotList.ContextMenu;}
			set {plotList.ContextMenu = value;}
		}

		public bool IsEditing 
		{get {return labelEditing;}}

		public bool NavigateItems(int direction) 
		{
			return plotList.CanMove(direction);
		}

		public override SelectionStatus SelectionStatus 
		{
			// With no editor there is no selection to report.
			get { return plotPane != null ? plotPane.SelectionStatus : SelectionStatus.None;}
		}
	}
}
