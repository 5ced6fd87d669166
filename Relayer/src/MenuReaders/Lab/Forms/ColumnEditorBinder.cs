/*
 * Overlays one editor control per column of a ReorderableListView on top of the single selected
 * row, so that row looks editable in place. The constructor checks that there is one editor slot
 * per column (null means that column has none), parents and hides the editors, sizes the rows and
 * hooks the list's events. Selection and click events position the editors over the selected row
 * and show them, and a scroll hides them. SetValues loads one value per column into the editors
 * and shows them. PositionEditors is the only place that computes editor bounds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MenuReaders.Lab.Forms {
	public class ColumnEditorBinder {
		/// <summary>
		/// Indexed by column, so editors[i] covers Columns[i]; it has the same length as the column
		/// count.
		/// </summary>
		private Control[] editors;
		private ReorderableListView listView;

		public ColumnEditorBinder(ReorderableListView owner, Control[] controls) {
			if(owner == null) {
				throw new ArgumentNullException("owner");
			}
			if(controls == null) {
				throw new ArgumentNullException("controls");
			}
			if(controls.Length != owner.Columns.Count) {
				throw new ArgumentException("'controls' parameter does not have the correct length.");
			}
			this.listView = owner;
			this.editors = controls;
			// Only text, combo and up-down editors count toward the row height, so a tall editor
			// of another kind does not stretch the rows.
			int editorHeight = 0;
			for(int i = 0;i < controls.Length;i++) {
				Control c = controls[i];
				if(c != null) {
					c.Parent = owner;
					c.Visible = false;
					if(c is TextBoxBase || c is ComboBox || c is UpDownBase) {
						if(editorHeight < c.Height) {
							editorHeight = c.Height;
						}
					}
				}
			}
			// Full-row selection and a kept highlight keep the selected row visible under the
			// editors when the list loses focus.
			this.listView.FullRowSelect = true;
			this.listView.HideSelection = false;
			this.listView.View = View.Details;
			this.listView.SmallImageList = new ImageList();
			// A 1-pixel-wide image list sets the row height to about the tallest text, combo or
			// up-down editor, so editors fit over a row. With no such editor it is 1 pixel high.
			this.listView.SmallImageList.ImageSize = new Size(1,Math.Max(editorHeight - 1,1));
			this.listView.BeforeLabelEdit += new LabelEditEventHandler(this.OnBeforeLabelEdit);
			this.listView.Click += new EventHandler(this.OnSelectionChanged);
			this.listView.SelectedIndexChanged += new EventHandler(this.OnSelectionChanged);
			this.listView.Scrolled += new EventHandler(this.OnListScrolled);
		}

		private void SetEditorsVisible(bool show) {
			for(int i = 0;i < this.editors.Length;i++) {
				Control c = this.editors[i];
				if(c != null) {
					c.Visible = show;
				}
			}
		}

		/// <summary>
		/// With more than one item selected, the editors keep whatever visibility they had.
		/// </summary>
		private void OnSelectionChanged(object sender,EventArgs e) {
			int selectedCount = this.listView.SelectedItems.Count;
			if(selectedCount == 1) {
				this.PositionEditors(this.listView.SelectedItems[0]);
				this.SetEditorsVisible(true);
			}
			else if(selectedCount == 0) {
				this.SetEditorsVisible(false);
			}
		}
		/// <summary>
		/// Moves the editors back over the row when a label edit starts on the selected item.
		/// </summary>
		private void OnBeforeLabelEdit(object sender,LabelEditEventArgs e) {
			ListViewItem item = this.listView.Items[e.Item];
			if(item.Selected) {
				this.PositionEditors(item);
			}
		}

		/// <summary>
		/// The editors' positions are stale after a scroll, so they are hidden until the selection
		/// changes again.
		/// </summary>
		private void OnListScrolled(object sender,EventArgs e) {
			this.SetEditorsVisible(false);
		}

		private void PositionEditors(ListViewItem itm) {
			// Starts 2 pixels in from the row's left edge, and each column's width is added even
			// when it has no editor, so later editors stay over their own columns.
			int left = 2 + itm.Bounds.Left;
			for(int i = 0;i < this.editors.Length;i++) {
				Control c = this.editors[i];
				if(c != null) {
					int width = this.listView.Columns[i].Width - 2;
					// Centers the editor on the row: for a 17-pixel row and a 21-pixel editor, top
					// is the row's top minus 2.
					int top = itm.Bounds.Top - (c.Height - itm.Bounds.Height) / 2;
					// Mono draws the rows in a child control of the list, which would cover the
					// editors, so there they sit on the list's parent, in front of the list.
					if(WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono)
						c.Parent = this.listView.Parent;
					// Row bounds are in the list's coordinates, so an editor parented elsewhere
					// gets them mapped through screen coordinates.
					Point p = c.Parent == this.listView ? new Point(left,top) : c.Parent.PointToClient(this.listView.PointToScreen(new Point(left,top)));
					c.SetBounds(p.X,p.Y,width,c.Height);
					if(c.Parent == this.listView)
						c.SendToBack();
					else
						c.BringToFront();
				}
				left += this.listView.Columns[i].Width;
			}
		}

		/// <summary>
		/// Expects one value per column, given in column order.
		/// </summary>
		public void SetValues(object[] values) {
			if(values == null) {
				throw new ArgumentNullException("values");
			}
			if(values.Length != this.editors.Length) {
				throw new ArgumentException("'values' parameter does not have the correct length.");
			}
			// With zero or several selected items the editors stay hidden.
			this.SetEditorsVisible(false);
			if(this.listView.SelectedItems.Count == 1) {
				ListViewItem item = this.listView.SelectedItems[0];
				// Scrolls the row into view before its bounds are read, so the editors land over
				// it.
				item.EnsureVisible();
				this.PositionEditors(item);
				for(int i = 0;i < this.editors.Length;i++) {
					Control c = this.editors[i];
					if(c != null) {
						TextBoxBase textBox = c as TextBoxBase;
						if(textBox != null) {
							textBox.Text = values[i].ToString();
						}
						ComboBox comboBox = c as ComboBox;
						if(comboBox != null) {
							comboBox.SelectedItem = values[i];
						}
						UpDownBase upDown = c as UpDownBase;
						if(upDown != null) {
							upDown.Text = values[i].ToString();
						}
						// Every non-null editor is shown, even one that is not a text box, combo
						// box or up-down.
						c.Visible = true;
					}
				}
			}
		}
	}
}
