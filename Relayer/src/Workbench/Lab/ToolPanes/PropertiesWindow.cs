using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Workbench.Lab.ToolPanes
{
	#region PropertiesWindow Class

	/// <summary>Provides a tool window that displays a list of properties for any object(s).</summary>
	public class PropertiesWindow : ToolPane
	{
		#region Fields

		/// <summary>Occurs when the view of the grid changes.</summary>
		public event EventHandler PropertySortChanged;
		/// <summary>Occurs when a property of one of the objects contained in the <see cref="PropertyGrid.SelectedObject"/> property changes.</summary>
		public event PropertyValueChangedEventHandler PropertyValueChanged;

		private bool canReset;
		private ToolPane feedbackUI;
		private PropertyGrid gridBody;
		private ComboBox comboBoxHeader;
		private ToolTip comboBoxTips;
		private System.ComponentModel.IContainer components;

		#endregion

		#region Methods

		/// <summary>Creates a new <see cref="PropertiesWindow"/> instance.</summary>
		public PropertiesWindow()
		{
			// No 3D frame is painted around this pane.
			this.DrawFrame = false;
		}

		/// <summary>Called to create a stub DockContent-derived object for this tool window.</summary>
		protected override void OnCreateStub(DockContent dockSite)
		{
			base.OnCreateStub(dockSite);

			dockSite.ShowHint = DockState.DockRight;
			dockSite.Icon = new Icon(typeof(PropertiesWindow), "prop2.ico");
			dockSite.Text = Strings.GetString("PropWin.Title");
		}

		/// <summary>Called to create the actual VS.NET-style docking window.</summary>
		protected override void OnCreateControls(DockContent dockSite)
		{
			base.OnCreateControls(dockSite);

			components = new System.ComponentModel.Container();
			gridBody = new PropertyGrid();
			comboBoxHeader = new ComboBox();
			comboBoxTips = new ToolTip(components);

			#region PropertyGrid.*

			gridBody.CommandsVisibleIfAvailable = true;
			gridBody.Dock = DockStyle.Fill;
			gridBody.LargeButtons = false;
			gridBody.LineColor = SystemColors.ControlLight;
			gridBody.ViewBackColor = SystemColors.Window;
			gridBody.ViewForeColor = SystemColors.WindowText;
			gridBody.PropertySortChanged += GridBody_PropertySortChanged;
			gridBody.PropertyValueChanged += GridBody_PropertyValueChanged;
			gridBody.SelectedGridItemChanged += GridBody_SelectedGridItemChanged;

			#endregion
			
			#region ComboBox.*
			
			comboBoxHeader.Dock = DockStyle.Top;
			comboBoxHeader.DrawMode = DrawMode.OwnerDrawFixed;
			comboBoxHeader.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxHeader.SelectedIndexChanged += comboBoxHeader_SelectedIndexChanged;
			comboBoxHeader.DrawItem += comboBoxHeader_DrawItem;

			#endregion

			dockSite.Controls.Add(gridBody);
			// The order of these two Add calls decides which control claims its docked edge first,
			// so the Fill grid and the Top combo box must stay in this order.
			dockSite.Controls.Add(comboBoxHeader);
			dockSite.DockPadding.Top = 2;
			dockSite.HideOnClose = true;
			// The name passed here selects the command set for this pane.
			InitCommandSets("Properties");
		}
		
		/// <summary>Overridden. Applies the layout of the grid and the combo box.</summary>
		protected override void ApplyLayout()
		{
			base.ApplyLayout();

			// Make the horizontal lines appear as a faint grey
			gridBody.LineColor = SystemColors.ControlLight;
			// Force the combo box to recalculate its dimensions from then on
			comboBoxHeader.ResetFont();
			// The height is set after the font reset, so it follows the restored font.
			comboBoxHeader.Height = comboBoxHeader.PreferredHeight;
		}

		private void GridBody_PropertySortChanged(object sender, EventArgs e)
		{
			if (PropertySortChanged != null)
			{
				PropertySortChanged(this, e);
			}
		}

		/// <summary>Overridden. See <see cref="Control.Dispose"/>.</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void comboBoxHeader_SelectedIndexChanged(object sender, EventArgs e)
		{
			object selection = comboBoxHeader.SelectedItem;
			if (selection != null)
			{
				ComboItemWrapper set = selection as ComboItemWrapper;
				if (set != null)
				{
					// Drill down into property page object
					gridBody.SelectedObject = set.Value;
				}
				else
				{
					// Otherwise, just set object selection
					gridBody.SelectedObject = selection;
				}
				// Clearing the tips lets the next DrawItem set a tooltip for the new selection.
				comboBoxTips.RemoveAll();
				// Only a change the user made in the combo box is pushed back to the source
				// window; changes made from code are not echoed back.
				if (comboBoxHeader.Focused)
				{
					// Pass the selection on only if user changed combo box selection
					feedbackUI.SetSelection(selection);
				}
			}
			else
			{
				// Always assert null selection unconditionally (not unlike Clear() button)
				gridBody.SelectedObject = null;
				// Both the single and the multiple selection are cleared, so neither one lingers
				// in the grid.
				gridBody.SelectedObjects = null;
			}
		}
		
		private void comboBoxHeader_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Draw custom font frequently used by this pane
			Font fontHdr = new Font(e.Font, FontStyle.Bold);
			// An index of -1 means no item, for example while the list is empty, so nothing is
			// drawn.
			if (e.Index > -1)
			{
				// Retrieve item under consideration
				object item = comboBoxHeader.Items[e.Index];
				string name = string.Empty;
				string typeName = null;

				// Draw standard combo box item background
				e.DrawBackground();

				using (ItemTextPainter helper = new ItemTextPainter(e.Graphics))
				{
					// Draw friendly name/title, if any
					ComboItemWrapper ni = item as ComboItemWrapper;
					if (ni != null)
					{
						// Draw first nested object display name
						name = ni.Name;
						helper.DrawText(name, new Point(e.Bounds.X + 4, e.Bounds.Y), fontHdr, e.ForeColor);
						if (ni.Value != null)
						{
							// Draw second nested object type name, if any
							typeName = ni.Value.GetType().Name;
							helper.DrawText(
								typeName,
								new Point(e.Bounds.X + helper.MeasureText(name, fontHdr).Width + 12, e.Bounds.Y),
								e.Font,
								e.ForeColor
							);
						}
					}
					else
					{
						// Draw friendly name/title, if any
						Type t = item.GetType();
						PropertyInfo pi = null;
						// The display name is read by reflection from the first of Name, Title or
						// Text that exists; if none exists, nothing is drawn.
						if ((pi = t.GetProperty("Name")) != null)
						{
							name = pi.GetValue(item, null) as string;
						}
						else if ((pi = t.GetProperty("Title")) != null)
						{
							name = pi.GetValue(item, null) as string;
						}
						else if ((pi = t.GetProperty("Text")) != null)
						{
							name = pi.GetValue(item, null) as string;
						}
						if (name != null)
						{
							helper.DrawText(name, new Point(e.Bounds.X + 4, e.Bounds.Y), fontHdr, e.ForeColor);
							typeName = t.Name;
							helper.DrawText(
								typeName,
								new Point(e.Bounds.X + helper.MeasureText(name, fontHdr).Width + 12, e.Bounds.Y),
								e.Font,
								e.ForeColor
							);
						}
					}
				}
				// After RemoveAll, only the first item drawn sets the tooltip; later draws leave
				// it unchanged.
				if (TextUtil.IsEmpty(comboBoxTips.GetToolTip(comboBoxHeader)))
				{
					// Set tool tip for the combo box only if there is no current tip
					if (typeName != null)
					{
						comboBoxTips.SetToolTip(comboBoxHeader, string.Format("{0} ({1})", name, typeName));
					}
					else if (name != null)
					{
						comboBoxTips.SetToolTip(comboBoxHeader, name);
					}
				}

				// Draw standard combo box focus state
				e.DrawFocusRectangle();
			}
			fontHdr.Dispose();
		}

		/// <summary>Reverts the selected grid item's property back to its default value.</summary>
		public void ResetSelectedValue()
		{
			// Requires a selected grid item. The old value is captured so that a change event is
			// raised only if the reset actually changed the value.
			object originalValue = gridBody.SelectedGridItem.Value;
			gridBody.ResetSelectedProperty();
			if (!object.Equals(gridBody.SelectedGridItem.Value, originalValue))
			{
				OnPropertyValueChanged(new PropertyValueChangedEventArgs(gridBody.SelectedGridItem, originalValue));
			}
		}
		
		private void GridBody_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			OnPropertyValueChanged(e);
		}

		private void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
		{
			this.gridBody.Refresh();
			if (PropertyValueChanged != null)
			{
				this.PropertyValueChanged(this, e);
			}
			if (feedbackUI != null)
			{
				feedbackUI.OnPropertyValueChanged();
			}
		}

		private void GridBody_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
		{
			// Raise helper flag used by CanReset property
			canReset = true;
			// A cleared selection has no grid item and nothing to reset.
			PropertyDescriptor pd = e.NewSelection != null ? e.NewSelection.PropertyDescriptor : null;
			if (pd == null)
			{
				canReset = false;
			}
			else if (gridBody.SelectedObjects != null && gridBody.SelectedObjects.Length > 1)
			{
				// When several objects are selected, the descriptor checks all of them together.
				canReset = pd.CanResetValue(gridBody.SelectedObjects);
			}
			else
			{
				canReset = pd.CanResetValue(gridBody.SelectedObject);
			}
			// The selection-changed notification is raised after canReset is updated, so handlers
			// see the new value.
			OnSelectionChanged(EventArgs.Empty);
		}

		private void Reset()
		{
			// Clear all object selections and the selectable object list
			gridBody.SelectedObject = null;
			comboBoxHeader.Items.Clear();
			comboBoxTips.RemoveAll();
		}

		private void SelectComboBoxItem(object value)
		{
			object currentValue = value;
			ComboItemWrapper nso = currentValue as ComboItemWrapper;
			if (nso != null)
			{
				currentValue = nso.Value;
			}
			// A one-element array collapses to its only element, and an empty array is treated as
			// no selection.
			Array currentSubset = currentValue as Array;
			if (currentSubset != null)
			{
				if (currentSubset.Length == 1)
				{
					// Exactly one object in the subset, minimize to single object selection
					currentValue = currentSubset.GetValue(0);
				}
				else if (currentSubset.Length == 0)
				{
					// An empty subset means no selection
					currentValue = null;
				}
			}

			if (currentValue == null)
			{
				// Place the combo box selection in undefined state, i.e. shows no selection
				this.comboBoxHeader.SelectedIndex = -1;
				// Clear the object selection (maintains one-to-one static reference)
				gridBody.SelectedObject = null;
				return;
			}

			if (currentSubset != null && currentSubset.Length > 1)
			{
				// Place the combo box selection in undefined state, i.e. shows no selection
				this.comboBoxHeader.SelectedIndex = -1;
				// Select all matching objects at once
				gridBody.SelectedObject = null;
				// The cast gives null for arrays that are not object[], such as int[], which
				// leaves nothing selected.
				gridBody.SelectedObjects = currentSubset as object[];
				return;
			}

			// Look for a matching object or a matching object embedded
			// as a ComboItemWrapper...
			int index = 0;
			foreach (object item in this.comboBoxHeader.Items)
			{
				// Matches by reference, not Equals, whether the object is held directly or
				// wrapped.
				if (item == currentValue)
				{
					// Found a one-to-one reference, stop linear search
					this.comboBoxHeader.SelectedIndex = index;
					return;
				}
				ComboItemWrapper info = item as ComboItemWrapper;
				if (info != null && info.Value == currentValue)
				{
					// Found a one-to-one reference nested as a ComboItemWrapper instance, break out!
					this.comboBoxHeader.SelectedIndex = index;
					return;
				}
				// When no match is found, index ends equal to Items.Count, which is the position
				// of the item added below.
				++index;
			}

			// Couldn't find a one-to-one reference yet, so now let's add this object
			// hereby creating a new one-to-one referential entry...
			if (nso != null)
			{
				this.comboBoxHeader.Items.Add(nso);
			}
			else
			{
				this.comboBoxHeader.Items.Add(currentValue);
			}
			// ...and select it!
			this.comboBoxHeader.SelectedIndex = index;
		}

		/// <summary>Invalidates and redraws this control.</summary>
		public override void Refresh()
		{
			this.comboBoxHeader.Refresh();
			this.gridBody.Refresh();
		}

		/// <summary>Occurs when the active document changes.</summary>
		private void Workspace_WindowActivated(object sender, EventArgs e)
		{
			ToolPane window = sender as ToolPane;
			if (window != null)
			{
				// A pane can pass its feedback role on to another pane; the provider returned here
				// is the one tracked.
				window = window.ContextFeedbackProvider;
			}
			// Activating this pane itself, or the pane already tracked, changes nothing.
			if (window != feedbackUI && window != this)
			{
				if (feedbackUI != null)
				{
					// Always detach previous event handlers
					WireUpUIObjectEventHandlers(false, false);
				}
				ToolPane previousUI = feedbackUI;
				feedbackUI = window;
				if (window != null)
				{
					// Connecting new instance
					WireUpUIObjectEventHandlers(true, false);
					// ...load the selectable objects of the new window and select its current selection
					Window_SelectionChanged(window, e);
					SelectComboBoxItem(window.Selection);
				}
				else
				{
					// Loosing active connection
					if (previousUI.GetToolControl() == null || previousUI.GetToolControl().IsDisposed)
					{
						Reset();
					}
				}
			}
		}

		/// <summary>Occurs when the selected object(s) changes.</summary>
		private void Window_SelectionChanged(object sender, EventArgs e)
		{
			if (feedbackUI != null)
			{
				// Clears the list before reloading it, so the combo box always mirrors the current
				// SelectableObjects.
				Reset();
				if (feedbackUI.SelectableObjects != null)
				{
					// Add
					this.comboBoxHeader.BeginUpdate();
					foreach (object item in feedbackUI.SelectableObjects)
					{
						this.comboBoxHeader.Items.Add(item);
					}
					this.comboBoxHeader.EndUpdate();
				}
				// Shows the current selection again, which Reset cleared; otherwise a context change
				// (a series renamed in the grid, for instance) leaves the grid empty.
				Window_PropertyValueChanged(sender, e);
			}
		}
		
		/// <summary>Occurs when the selected object(s) properties change.</summary>
		private void Window_PropertyValueChanged(object sender, EventArgs e)
		{
			// Skipped while the user is working in the combo box, so their choice is not
			// overwritten.
			if (!comboBoxHeader.Focused && feedbackUI != null)
			{
				if (feedbackUI.SelectableObjects == null)
				{
					this.comboBoxHeader.Items.Clear();
				}
				SelectComboBoxItem(feedbackUI.Selection);
			}
		}

		/// <summary>Occurs when the selected objects(s) state are invalidated.</summary>
		private void Window_StateInvalidated(object sender, EventArgs e)
		{
			if (!comboBoxHeader.Focused && feedbackUI != null)
			{
				Refresh();
			}
		}

		/// <summary>Makes or breaks connection between tools and document window event handlers.</summary>
		private void WireUpUIObjectEventHandlers(bool add, bool includeWindowActivate)
		{
			// New delegates are created on each call; removal still works because delegates with
			// the same target and method compare equal.
			EventHandler selectionChanged = new EventHandler(Window_SelectionChanged);
			EventHandler propValChanged = new EventHandler(Window_PropertyValueChanged);
			EventHandler stateInvalid = new EventHandler(Window_StateInvalidated);

			if (add)
			{
				if (includeWindowActivate)
				{
					WindowEvents.WindowActivated += new EventHandler(Workspace_WindowActivated);
				}
				if (this.feedbackUI != null)
				{
					this.feedbackUI.ContextChanged += selectionChanged;
					this.feedbackUI.SelectionChanged += propValChanged;
					this.feedbackUI.ViewsUpdated += stateInvalid;
				}
			}
			else
			{
				if (includeWindowActivate)
				{
					WindowEvents.WindowActivated -= new EventHandler(Workspace_WindowActivated);
				}
				if (this.feedbackUI != null)
				{
					this.feedbackUI.ContextChanged -= selectionChanged;
					this.feedbackUI.SelectionChanged -= propValChanged;
					this.feedbackUI.ViewsUpdated -= stateInvalid;
				}
			}
		}

		/// <summary>Overridden. See <see cref="Form.OnClosed"/>.</summary>
		protected override void OnClosed(EventArgs e)
		{
			WireUpUIObjectEventHandlers(false, true);
			base.OnClosed(e);
		}

		/// <summary>Overridden. See <see cref="Control.OnVisibleChanged"/>.</summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (this.Visible)
			{
				// Opened with no window activated since (first shown after the document, or the
				// cross cleared it), the pane follows the active document.
				if (feedbackUI == null)
				{
					feedbackUI = AppHost.ActiveEditor;
				}
				// The list is loaded before the handlers are wired, so the pane shows current
				// state as soon as it becomes visible.
				Window_SelectionChanged(AppHost.MainWindow.ActiveWindow, EventArgs.Empty);
				Window_PropertyValueChanged(AppHost.MainWindow.ActiveWindow, EventArgs.Empty);
				// The handlers still attached from the last show are taken off first, so each is
				// attached once.
				WireUpUIObjectEventHandlers(false, true);
				WireUpUIObjectEventHandlers(true, true);
			}
			else
			{
				// The static WindowActivated handler stays attached while the pane is hidden; only
				// OnClosed removes it.
				WireUpUIObjectEventHandlers(false, false);
				Reset();
			}
			base.OnVisibleChanged(e);
		}

		#endregion

		#region Properties

		/// <summary>Gets or sets a value indicating whether the help text description pane is visible.</summary>
		public bool HelpVisible
		{
			get
			{
				return this.gridBody.HelpVisible;
			}
			set
			{
				this.gridBody.HelpVisible = value;
			}
		}

		/// <summary>Gets or sets the view for property values; categorized or alphabetical listing.</summary>
		/// <value>One of the <see cref="PropertySort"/> values indicating the view for the grid.</value>
		public PropertySort PropertySort
		{
			get
			{
				return this.gridBody.PropertySort;
			}
			set
			{
				this.gridBody.PropertySort = value;
			}
		}

		/// <summary>Gets value indicating if the selected property value can be reset to its default value.</summary>
		public bool CanReset
		{
			get
			{
				return this.canReset;
			}
		}

		#endregion
	}

	#endregion
}
