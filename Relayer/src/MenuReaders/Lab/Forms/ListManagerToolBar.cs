/*
 * A flat toolbar docked under a ListView, ListBox or TreeView that offers New, Edit, Delete, Move
 * Up and Move Down for the target's items. The constructor creates only the requested buttons,
 * hooks the target's key presses, and hooks selection changes for a list view or list box. It also
 * loads the button images from an embedded strip. Selection changes decide which buttons are
 * enabled. Clicks and the Delete, Alt+N and F2 keys lead to AddNew, DeleteSelected, EditSelected
 * and MoveSelected, and each of these acts only while its button exists and is enabled. Hosts can
 * replace adding and editing through NewItem and EditItem, and can cancel a deletion through
 * Deleting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Workbench.Lab;

namespace MenuReaders.Lab.Forms
{
	/// <summary>
	/// A toolbar that adds, edits, deletes and reorders the items of a list view, list box or tree view.
	/// </summary>
	internal class ListManagerToolBar : ToolBar
	{
		/// <summary>
		/// A button not requested in the constructor stays null; the properties below then return
		/// null or false and ignore sets.
		/// </summary>
		private ToolBarButton newButton;
		private ToolBarButton deleteButton;
		private ToolBarButton editButton;
		private ToolBarButton moveUpButton;
		private ToolBarButton moveDownButton;
		/// <summary>
		/// Exactly one of these three is non-null, chosen by the type of the target control.
		/// </summary>
		private ListView listView;
		private ListBox listBox;
		private TreeView treeView;

		/// <summary>
		/// Raised before anything is removed; setting Cancel on the arguments stops the deletion,
		/// and Deleted is then not raised.
		/// </summary>
		public event CancelEventHandler Deleting;
		public event EventHandler Deleted;
		/// <summary>
		/// With a handler attached, Edit is enabled for any non-empty selection, multiple items
		/// included, and no in-place label edit starts.
		/// </summary>
		public event EventHandler EditItem;
		/// <summary>
		/// With a handler attached, the default of appending a placeholder item is skipped.
		/// </summary>
		public event EventHandler NewItem;

		public string NewButtonText
		{
			get
			{
				if (newButton == null)
					return null;
				return newButton.Text;
			}
			set
			{
				// The inner assignment returns value, so the button's Text is value and its
				// tooltip is that text with the mnemonic removed.
				if (newButton != null)
					newButton.ToolTipText = TextUtil.RemoveMnemonic(newButton.Text = value);
			}
		}

		public string EditButtonText
		{
			get
			{
				if (editButton == null)
					return null;
				return editButton.Text;
			}
			set
			{
				if (editButton != null)
					editButton.ToolTipText = TextUtil.RemoveMnemonic(editButton.Text = value);
			}
		}

		public Menu NewButtonMenu
		{
			get
			{
				if (newButton == null)
					return null;
				return newButton.DropDownMenu;
			}
			set
			{
				if (newButton != null)
				{
					// A menu turns the button into a drop-down; null turns it back into a push
					// button.
					newButton.Style = value != null ? ToolBarButtonStyle.DropDownButton : ToolBarButtonStyle.PushButton;
					newButton.DropDownMenu = value;
				}
			}
		}

		public bool NewButtonEnabled
		{
			get
			{
				if (newButton == null)
					return false;
				return newButton.Enabled;
			}
			set
			{
				if (newButton != null)
					newButton.Enabled = value;
			}
		}

		public bool EditButtonEnabled
		{
			get
			{
				if (editButton == null)
					return false;
				return editButton.Enabled;
			}
			set
			{
				if (editButton != null)
					editButton.Enabled = value;
			}
		}

		public bool DeleteButtonEnabled
		{
			get
			{
				if (deleteButton == null)
					return false;
				return deleteButton.Enabled;
			}
			set
			{
				if (deleteButton != null)
					deleteButton.Enabled = value;
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null target and ArgumentException for any control
		/// that is not one of the three supported types.
		/// </summary>
		public ListManagerToolBar(Control target, bool useNew, bool useEdit, bool useDelete, bool useMove)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			listView = target as ListView;
			listBox = target as ListBox;
			treeView = target as TreeView;
			if (listView == null && listBox == null && treeView == null)
				throw new ArgumentException("The specified control must be of type ListView, ListBox, or TreeView.");

			target.KeyDown += new KeyEventHandler(OnTargetKeyDown);
			if (listView != null)
				listView.SelectedIndexChanged += new EventHandler(OnSelectionChanged);
			if (listBox != null)
				listBox.SelectedIndexChanged += new EventHandler(OnSelectionChanged);

			Appearance = ToolBarAppearance.Flat;
			Divider = false;
			Dock = DockStyle.Bottom;
			DropDownArrows = true;
			TabStop = true;
			TextAlign = ToolBarTextAlign.Right;

			ImageList images = new ImageList();
			images.ColorDepth = ColorDepth.Depth24Bit;
			images.TransparentColor = Color.Magenta;
			images.ImageSize = new Size(16, 16);
			// The strip is cut into 16x16 images. Indexes 0-4 are New, Edit, Delete, Move Up and
			// Move Down.
			// With its handle made, the list copies the strip as it is added, so the strip is
			// disposed right away.
			System.IntPtr handle = images.Handle;
			using (Bitmap strip = new Bitmap(typeof(ListManagerToolBar), "ListManager.bmp"))
				images.Images.AddStrip(strip);
			ImageList = images;

			// New carries its own separator, which sets it apart from whatever buttons follow.
			if (useNew)
			{
				newButton = new ToolBarButton();
				newButton.ImageIndex = 0;
				newButton.ToolTipText = TextUtil.RemoveMnemonic(newButton.Text = Strings.GetString("Label.New"));
				Buttons.Add(newButton);

				ToolBarButton separator = new ToolBarButton();
				separator.Style = ToolBarButtonStyle.Separator;
				Buttons.Add(separator);
			}

			if (useEdit)
			{
				editButton = new ToolBarButton();
				// Edit, Delete, Move Up and Move Down all start disabled until a selection enables
				// them; New starts enabled.
				editButton.Enabled = false;
				editButton.ToolTipText = TextUtil.RemoveMnemonic(editButton.Text = Strings.GetString("Label.Edit"));
				editButton.ImageIndex = 1;
				Buttons.Add(editButton);
			}

			if (useDelete)
			{
				deleteButton = new ToolBarButton();
				deleteButton.Enabled = false;
				string deleteText = Strings.GetString("Label.Delete");
				// Delete shows its caption only when it is the leftmost button. With New or Edit
				// present it shows an icon and tooltip only; with Delete and Move requested alone,
				// Delete shows text and Move Up does not.
				if (!useNew && !useEdit)
					deleteButton.Text = deleteText;
				deleteButton.ToolTipText = TextUtil.RemoveMnemonic(deleteText);
				deleteButton.ImageIndex = 2;
				Buttons.Add(deleteButton);
			}

			if (useMove)
			{
				ToolBarButton separator = new ToolBarButton();
				separator.Style = ToolBarButtonStyle.Separator;
				Buttons.Add(separator);

				moveUpButton = new ToolBarButton();
				moveUpButton.Enabled = false;
				string moveUpText = Strings.GetString("Label.MoveUp");
				// Move Up shows its caption only when it is the first button on the bar.
				if (!useNew && !useEdit && !useDelete)
					moveUpButton.Text = moveUpText;
				moveUpButton.ToolTipText = TextUtil.RemoveMnemonic(moveUpText);
				moveUpButton.ImageIndex = 3;
				Buttons.Add(moveUpButton);

				moveDownButton = new ToolBarButton();
				moveDownButton.Enabled = false;
				moveDownButton.ToolTipText = TextUtil.RemoveMnemonic(Strings.GetString("Label.MoveDown"));
				moveDownButton.ImageIndex = 4;
				Buttons.Add(moveDownButton);
			}

			if (Buttons.Count == 1)
			{
				ToolBarButton onlyButton = Buttons[0];
				if (TextUtil.IsEmpty(onlyButton.Text))
					onlyButton.Text = onlyButton.ToolTipText;
			}
		}

		/// <summary>
		/// The image list was made in the constructor, and the new button's drop-down menu was
		/// assigned through NewButtonMenu. The base still disposes in the finally block if either
		/// of these throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					ImageList.Dispose();
					if (newButton != null && newButton.DropDownMenu != null)
						newButton.DropDownMenu.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Buttons are matched by reference, so separators fall through. The base call then raises
		/// ButtonClick for every button.
		/// </summary>
		protected override void OnButtonClick(ToolBarButtonClickEventArgs e)
		{
			if (e.Button == newButton)
				AddNew();
			else if (e.Button == deleteButton)
				DeleteSelected();
			else if (e.Button == editButton)
				EditSelected();
			else if (e.Button == moveUpButton)
				MoveSelected(true);
			else if (e.Button == moveDownButton)
				MoveSelected(false);

			base.OnButtonClick(e);
		}

		/// <summary>
		/// For a list box, moving needs exactly one selected item that is not at the edge. With
		/// five items and index 4 selected, Up is enabled and Down is not, since 4 &lt; 4 fails.
		/// Delete needs any selection. Edit needs any selection when an EditItem handler exists;
		/// otherwise it needs exactly one item in a list view.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			int selectedCount = 0;
			if (listView != null)
			{
				selectedCount = listView.SelectedItems.Count;
				if (moveUpButton != null)
					moveUpButton.Enabled = ReorderableListView.CanMove(listView, -1);
				if (moveDownButton != null)
					moveDownButton.Enabled = ReorderableListView.CanMove(listView, 1);
			}

			if (listBox != null)
			{
				int selectedIndex = -1;
				selectedCount = listBox.SelectedItems.Count;
				if (selectedCount != 0)
					selectedIndex = listBox.SelectedIndices[0];
				int itemCount = listBox.Items.Count;
				if (moveUpButton != null)
					moveUpButton.Enabled = selectedCount == 1 && selectedIndex > 0;
				if (moveDownButton != null)
					moveDownButton.Enabled = selectedCount == 1 && selectedIndex < itemCount - 1;
			}

			if (deleteButton != null)
				deleteButton.Enabled = selectedCount != 0;
			if (editButton != null)
				editButton.Enabled = EditItem != null ? selectedCount != 0 : selectedCount == 1 && listView != null;
		}

		private void OnTargetKeyDown(object sender, KeyEventArgs e)
		{
			// Handled starts true and is reset for other keys and for N without Alt. Delete and F2
			// are consumed even when their buttons are disabled.
			e.Handled = true;
			switch (e.KeyCode)
			{
				case Keys.Delete:
					DeleteSelected();
					break;
				case Keys.N:
					if (e.Alt)
						AddNew();
					else
						e.Handled = false;
					break;
				case Keys.F2:
					EditSelected();
					break;
				default:
					e.Handled = false;
					break;
			}
		}

		/// <summary>
		/// Without a NewItem handler, a placeholder text is appended to a list view or list box; a
		/// tree view gets nothing.
		/// </summary>
		private void AddNew()
		{
			if (newButton == null || !newButton.Enabled)
				return;

			if (NewItem != null)
			{
				NewItem(this, EventArgs.Empty);
				return;
			}

			string text = Strings.GetString("Label.NewItem");
			if (listView != null)
				listView.Items.Add(text);
			if (listBox != null)
				listBox.Items.Add(text);
		}

		private void DeleteSelected()
		{
			int selectedCount = 0;
			// selectedCount stays 0 while the Delete button is missing or disabled, so the method
			// returns below.
			if (deleteButton != null && deleteButton.Enabled)
			{
				if (listView != null)
					selectedCount = listView.SelectedItems.Count;
				if (listBox != null)
					selectedCount = listBox.SelectedItems.Count;
				if (treeView != null)
					selectedCount = treeView.SelectedNode == null ? 0 : 1;
			}

			if (selectedCount == 0)
				return;

			CancelEventArgs args = new CancelEventArgs(false);
			if (Deleting != null)
				Deleting(this, args);
			if (args.Cancel)
				return;

			if (listView != null)
			{
				ReorderableListView.RemoveSelected(listView);
			}
			else if (listBox != null && listBox.SelectedItems.Count != 0)
			{
				// Removing from the last index backwards keeps the indices not yet visited valid.
				// Afterwards the selection goes to the first removed position, clamped to the end.
				// With five items and 3 and 4 selected, three items remain and Math.Min(3, 2)
				// selects index 2.
				int firstIndex = listBox.SelectedIndices[0];
				listBox.BeginUpdate();
				for (int i = listBox.Items.Count - 1; i >= 0; i--)
				{
					if (listBox.SelectedIndices.Contains(i))
						listBox.Items.RemoveAt(i);
				}
				listBox.EndUpdate();
				if (listBox.Items.Count != 0)
					listBox.SelectedIndex = Math.Min(firstIndex, listBox.Items.Count - 1);
			}
			else if (treeView != null)
			{
				TreeNode node = treeView.SelectedNode;
				if (node != null)
				{
					// Unchecking first raises the tree's check events while the node is still in
					// the tree.
					if (treeView.CheckBoxes)
						node.Checked = false;
					node.Remove();
				}
			}

			if (Deleted != null)
				Deleted(this, EventArgs.Empty);
		}

		/// <summary>
		/// A list box has no in-place edit, so without an EditItem handler only a single list view
		/// item or a tree node is edited.
		/// </summary>
		private void EditSelected()
		{
			if (editButton == null || !editButton.Enabled)
				return;

			if (EditItem != null)
			{
				EditItem(this, EventArgs.Empty);
				return;
			}

			if (listView != null && listView.SelectedItems.Count == 1)
			{
				listView.SelectedItems[0].BeginEdit();
				return;
			}

			if (treeView != null && treeView.SelectedNode != null)
				treeView.SelectedNode.BeginEdit();
		}

		private void MoveSelected(bool up)
		{
			// Moving requires both move buttons to exist and the button for this direction to be
			// enabled.
			bool canMove = moveUpButton != null && moveDownButton != null && (up && moveUpButton.Enabled || !up && moveDownButton.Enabled);

			if (listView != null && canMove)
				ReorderableListView.MoveSelected(listView, null, up ? -1 : 1);

			if (listBox != null && listBox.SelectedItems.Count == 1 && canMove)
			{
				object item = listBox.SelectedItem;
				int index = listBox.SelectedIndex;
				int newIndex = -1;
				if (up && index > 0)
					newIndex = index - 1;
				else if (!up && index < listBox.Items.Count - 1)
					newIndex = index + 1;

				if (newIndex >= 0)
				{
					// Swaps with the neighbour and selects it. Moving index 2 up puts item 1 at
					// index 2 and the moved item at index 1, then selects index 1.
					listBox.Items[index] = listBox.Items[newIndex];
					listBox.Items[newIndex] = item;
					listBox.SelectedIndex = newIndex;
				}
			}
		}
	}
}
