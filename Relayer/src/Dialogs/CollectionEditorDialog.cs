namespace Dialogs
{
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;
	using MenuReaders.Lab.Forms;
	using Workbench.Lab;

	/// <summary>Dialog for editing a list of items</summary>
	public class CollectionEditorDialog : BaseDialog {

		#region Constructors

		/// <summary>Default constructor</summary>
		public CollectionEditorDialog() {
			InitializeControls();
		}

		#endregion

		#region Vars

		PropertyGrid propertyGrid;
		ListBox itemList;

		Type itemType;
		/// <summary>
		/// Static, so the flag is shared by every instance of the dialog. It is true only while
		/// EditArray shows a dialog.
		/// </summary>
		internal static bool editing;

		#endregion

		#region Initializer

		void InitializeControls() 
		{
			propertyGrid = new PropertyGrid();
			itemList = new ListBox();
			ListManagerToolBar toolBar = new ListManagerToolBar(itemList, true, false, true, true);
			Splitter splitter = new Splitter();
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.ToolbarVisible = false;
			propertyGrid.PropertySort = PropertySort.Alphabetical;
			propertyGrid.HelpVisible = false;
			propertyGrid.TabIndex = 12;
			propertyGrid.PropertyValueChanged += OnPropertyValueChanged;
			itemList.Dock = DockStyle.Left;
			itemList.SelectionMode = SelectionMode.One;
			itemList.IntegralHeight = false;
			itemList.SelectedIndexChanged += OnSelectedIndexChanged;
			itemList.TabIndex = 10;
			splitter.Dock = DockStyle.Left;
			splitter.Width = 8;
			toolBar.NewItem += new EventHandler(OnNewItem);
			toolBar.TabIndex = 11;
			SuspendLayout();
			SetOkCancelButtons(string.Empty);
			Controls.Add(toolBar);
			toolBar.BringToFront();
			Controls.Add(itemList);
			itemList.BringToFront();
			Controls.Add(splitter);
			splitter.BringToFront();
			Controls.Add(propertyGrid);
			propertyGrid.BringToFront();
			FormBorderStyle = FormBorderStyle.Sizable;
			OnApplyLayout();
			ResumeLayout();
		}


		void OnPropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
			// When the list has the focus, no refresh is needed. Reassigning the item makes the
			// list box redraw its text after a property edit.
			if (!itemList.Focused) {
				// Refresh the edited item in the list
				int index = itemList.SelectedIndex;
				object selected = itemList.SelectedItem;
				itemList.Items[index] = selected;
			}
		}


		void OnNewItem(object sender, EventArgs e) {
			// Create a new instance of the item type
			object instance = Activator.CreateInstance(itemType);

			if (instance != null) {
				// Give it a default name if the type has a Name property,
				// then add it to the list and select it.
				PropertyInfo pi = itemType.GetProperty("Name");
				// Name is set only when the type has a property by that name, and it must accept a
				// string.
				if (pi != null) {
					pi.SetValue(instance, 
						Strings.GetString("Label.NewItem"), null);
				}
				itemList.SelectedIndex = itemList.Items.Add(instance);
			}
		}


		void OnSelectedIndexChanged(object sender, EventArgs e) {
			// Show the selected objects in the property grid
			object[] selected = new object[itemList.SelectedItems.Count];
			itemList.SelectedItems.CopyTo(selected, 0);
			propertyGrid.SelectedObjects = selected;
		}

		#endregion

		#region OnApplyLayout

		/// <summary>Overriden layout for stacking</summary>
		protected override void OnApplyLayout() {
			// The sizes scale with font-derived units, so the layout follows the system font.
			itemList.Width = BaseFontWidth * 20;
			ComputeLayout(new Size(AppHost.MainWindow.AverageCharWidth() * 60, 15 * Font.Height));
		}

		#endregion

		#region Show

		/// <summary>Shows a dialog that edits copies of the array's items</summary>
		public object[] EditArray(ICloneable[] original, string title, string prompt) {
			// Determines the element type of the array, adds copies of the
			// items to the list and sets the title and prompt.
			Type baseType = original.GetType().GetElementType();
			Text = title;
			Prompt = prompt;
			itemType = baseType;

			// The items are clones, so cancelling leaves the original objects unchanged. A null
			// element throws here.
			object[] data = new ICloneable[original.Length];
			for (int i=0; i<data.Length; i++) {
				data[i] = original[i].Clone();
			}

			itemList.Items.AddRange(data);

			if (itemList.Items.Count != 0) {
				itemList.SelectedIndex = 0;
			}

			// Shows dialog and returns a list of the changed objects
			editing = true;
			if (ShowDialog() == DialogResult.OK) {
				editing = false;
				// The result uses the original element type. Items added with New must be of that
				// type or the copy fails.
				object[] ret = Array.CreateInstance(baseType, itemList.Items.Count) as object[];
				itemList.Items.CopyTo(ret, 0);
				return ret;
			} else {
				editing = false;
				return null;
			}
		}
		#endregion

	}
}
