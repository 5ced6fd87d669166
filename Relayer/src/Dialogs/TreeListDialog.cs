/*
 * Lets the user build a list of string entries by checking items in a categorized tree, with the
 * chosen entries mirrored in a sorted, multi-select list box. LoadTree fills the tree from the
 * list files found for FileName, placing a fixed recent-entries category first. Checking,
 * unchecking, typing new items and deleting list rows all go through AddEntry and RemoveEntry,
 * which keep check marks and the list in step. EditEntries seeds the list, shows the dialog and
 * copies the list back on OK. On close, if the tree was edited, its CategoryNode categories other
 * than the recent one are written under the user application data folder.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Workbench.Lab;
using MenuReaders.Lab.Forms;

namespace Dialogs
{
    /// <summary> 
    /// A helper dialog to pick a list of entries from categorized tree lists.
    /// </summary>
    public class TreeListDialog : BaseDialog
    {
        /// <summary>
        /// The menu of the tree toolbar's New button: a new item or a new category.
        /// </summary>
        private System.Windows.Forms.ContextMenu treecontextmenu;

        /// <summary>
        /// Setting FileName reloads the tree from this name. The same name is the relative path
        /// used under UserAppDataPath when saving.
        /// </summary>
        private string fileName;

        /// <summary>
        /// treeChanged marks structural edits that make OnClosed rewrite the file. isDirty marks
        /// changes to the selection list and is exposed through IsDirty.
        /// </summary>
        private bool treeChanged;
        private bool isDirty;
        /// <summary>
        /// Re-entrancy guard: setting Checked inside AddEntry or RemoveEntry raises AfterCheck,
        /// which would call them again while the tree is still being walked.
        /// </summary>
        private bool updating;
        /// <summary>
        /// The first root node that LoadTree creates. It cannot be removed, renamed or saved, and
        /// its placeholder is the target of both New Item actions.
        /// </summary>
        private System.Windows.Forms.TreeNode recentNode;
        private System.Windows.Forms.Panel treePanel;
        private MenuReaders.Lab.Forms.ListManagerToolBar treeToolBar;
        private System.Windows.Forms.ListBox selectionList;
        private System.Windows.Forms.TreeView tree;
        private System.Windows.Forms.CheckBox noWarningsCheckBox;
        private System.Windows.Forms.Label headerLabel;

        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public TreeListDialog()
        {
            treePanel = new System.Windows.Forms.Panel();
            // The tree panel docks on the leading side, which is the right side in right-to-left
            // layouts.
            treePanel.Dock =
                this.RightToLeft == RightToLeft.Yes
                ? System.Windows.Forms.DockStyle.Right
                : System.Windows.Forms.DockStyle.Left;

            tree = new System.Windows.Forms.TreeView();
            tree.CheckBoxes = true;
            tree.Dock = System.Windows.Forms.DockStyle.Fill;
            tree.HideSelection = false;
            tree.LabelEdit = true;
            tree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(OnTreeAfterCheck);
            tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(OnTreeAfterSelect);
            tree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(OnTreeAfterLabelEdit);
            tree.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(OnTreeBeforeLabelEdit);

            this.treeToolBar = new MenuReaders.Lab.Forms.ListManagerToolBar(tree, true, true, true, false);
            this.treeToolBar.NewItem += new System.EventHandler(OnTreeAddClicked);
            this.treeToolBar.Deleting += new System.ComponentModel.CancelEventHandler(OnTreeRemoving);

            this.headerLabel = new System.Windows.Forms.Label();
            this.headerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.headerLabel.Text = Workbench.Lab.Strings.GetString("TreeListDlg.SelectionHeader");

            this.selectionList = new System.Windows.Forms.ListBox();
            this.selectionList.Dock = System.Windows.Forms.DockStyle.Top;
            this.selectionList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.selectionList.Sorted = true;

            this.noWarningsCheckBox = new System.Windows.Forms.CheckBox();
            this.noWarningsCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.noWarningsCheckBox.Text = Workbench.Lab.Strings.GetString("TreeListDlg.NoWarnings");

            var selectionToolBar = new MenuReaders.Lab.Forms.ListManagerToolBar(selectionList, false, false, true, false);
            selectionToolBar.Dock = System.Windows.Forms.DockStyle.Top;
            selectionToolBar.Deleted += new System.EventHandler(OnSelectionDeleted);
            selectionToolBar.Deleting += new System.ComponentModel.CancelEventHandler(OnSelectionRemoving);

            treecontextmenu = new System.Windows.Forms.ContextMenu();
            // These two entries form the menu of the tree toolbar's New button.
            treecontextmenu.MenuItems.Add(Workbench.Lab.Strings.GetString("TreeListDlg.NewItem"), OnNewItemClicked);
            treecontextmenu.MenuItems.Add(Workbench.Lab.Strings.GetString("TreeListDlg.NewCategory"), OnNewCategoryClicked);
            this.treeToolBar.NewButtonMenu = treecontextmenu;

            this.treePanel.SuspendLayout();
            this.SuspendLayout();

            SetOkCancelButtons(string.Empty);

            // WinForms docks controls starting from the back of the z-order. This sequence
            // therefore docks the tree panel first, then the header, the selection list and its
            // toolbar from the top down. The check box is not docked and is placed in
            // OnApplyLayout.
            this.Controls.Add(this.treePanel);
            this.treePanel.BringToFront();
            this.Controls.Add(this.headerLabel);
            this.headerLabel.BringToFront();
            this.Controls.Add(selectionList);
            selectionList.BringToFront();
            this.Controls.Add(selectionToolBar);
            selectionToolBar.BringToFront();
            this.Controls.Add(this.noWarningsCheckBox);
            this.noWarningsCheckBox.BringToFront();

            this.treePanel.Controls.Add(this.tree);
            this.treePanel.Controls.Add(this.treeToolBar);
            // Sending the toolbar to the back of the panel lays it out before the Fill-docked
            // tree, which then takes the remaining space.
            this.treeToolBar.SendToBack();
            OnApplyLayout();
            this.ResumeLayout();
            this.treePanel.ResumeLayout();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    treecontextmenu.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        protected override void OnApplyLayout()
        {
            int mh = this.Font.Height;
            int mw = this.BaseFontWidth;
            // The layout area is requested as 64 base character widths by 24 font lines. The tree
            // panel takes 45% of its width; for example, a 400-pixel area gives a 180-pixel panel.
            // The two-character padding sits on the side facing the selection list.
            var area = ComputeLayout(new Size(mw * 64, mh * 24));
            treePanel.Width = area.Width * 45 / 100;
            if (this.RightToLeft == RightToLeft.Yes)
            {
                treePanel.DockPadding.Right = 0;
                treePanel.DockPadding.Left = mw * 2;
            }
            else
            {
                treePanel.DockPadding.Left = 0;
                treePanel.DockPadding.Right = mw * 2;
            }
            selectionList.Height = mh * 18;
            this.headerLabel.Height = mh * 3 / 2;
            // The check box spans 3/5 of the area width at its bottom edge, aligned right in
            // right-to-left layouts. For example, an area 500 wide with Right at 510 gives x = 510
            // - 300 = 210.
            this.noWarningsCheckBox.Location = new Point(
                (this.RightToLeft == RightToLeft.Yes ? area.Right - area.Width * 3 / 5 : area.Left),
                area.Bottom);
            this.noWarningsCheckBox.Size = new Size(
                area.Width * 3 / 5,
                mh * 2);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            NativeMethods.SetExplorerTheme(tree);
        }

        private void OnSelectionRemoving(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // iterate backwards because we'll be removing items
            for (int i = selectionList.Items.Count - 1; i >= 0; i--)
            {
                if (selectionList.SelectedIndices.Contains(i))
                {
                    // RemoveEntry also unchecks every tree item with this text, along with that
                    // item's category.
                    RemoveEntry(selectionList.Items[i] as string);
                }
            }
        }

        private void OnSelectionDeleted(object sender, EventArgs e)
        {
            // The toolbar has removed the rows by this point, so the selection is marked changed
            // for IsDirty.
            isDirty = true;
        }

        private void OnTreeAddClicked(object sender, EventArgs e)
        {
            // A CategoryNode's first child is always its placeholder. Editing it sends the typed
            // name through OnTreeAfterLabelEdit, which adds it as a checked item to the
            // recent-entries category.
            var placeholder = recentNode.Nodes[0];
            placeholder.EnsureVisible();
            tree.SelectedNode = placeholder;
            placeholder.BeginEdit();
        }

        private void OnTreeRemoving(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var selected = tree.SelectedNode;
            // Placeholder nodes are refused here as well as the recents category.
            if (selected == recentNode || selected is NewItemNode)
            {
                // The recents node is not removable!
                AppHost.ShowWarning(Workbench.Lab.Strings.GetString("Error.CantRemove"));
                e.Cancel = true;
            }
            else
            {
                bool confirmed = false;
                if (noWarningsCheckBox.Checked)
                {
                    // User disabled warnings
                    confirmed = true;
                }
                else
                {
                    confirmed = MessageBox.Show(
                        Workbench.Lab.Strings.GetString("Text.ConfirmDelete"),
                        this.ProductName,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning) == DialogResult.Yes;
                }
                // The removal goes ahead only when confirmed. Only a confirmed removal sets
                // treeChanged, so the file is rewritten on close.
                e.Cancel = !confirmed;
                if (confirmed)
                {
                    treeChanged = true;
                }
            }
            // Disabled after every attempt; OnTreeAfterSelect enables it again on the next
            // selection.
            treeToolBar.DeleteButtonEnabled = false;
        }

        public string SelectionHeaderText
        {
            get { return headerLabel.Text; }
            set { headerLabel.Text = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                // Reloading replaces every tree node, so existing check marks are lost.
                LoadTree();
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
        }

        /// <summary>
        /// Seeding calls AddEntry, which checks matching tree items only if the tree is already
        /// loaded, so set FileName first. Seeding any entry sets isDirty. Duplicate inputs appear
        /// once, because the list skips existing text.
        /// </summary>
        public System.Collections.Specialized.StringCollection EditEntries(System.Collections.Specialized.StringCollection data)
        {
            var items = selectionList.Items;
            items.Clear();
            if (data != null)
            {
                foreach (var entry in data)
                {
                    AddEntry(entry);
                }
            }
            // On cancel, data is returned unchanged, or null if it was null. On OK, the input
            // collection is refilled in place, or a new one is created, in the list's sorted
            // order.
            if (ShowDialog() == DialogResult.OK)
            {
                if (data == null)
                {
                    // Create a resulting instance
                    data = new StringCollection();
                }
                else
                {
                    // Clear the input instance for reuse!
                    data.Clear();
                }
                foreach (string entry in selectionList.Items)
                {
                    data.Add(entry);
                }
            }
            return data;
        }

        private void OnTreeAfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // EndEdit(false) commits a label edit that is still open before the check is
            // processed.
            if (e.Node.IsEditing)
            {
                e.Node.EndEdit(false);
            }
            if (e.Node.Checked)
            {
                // A checked item is not editable under CanEdit, so checking disables the edit
                // button at once.
                treeToolBar.EditButtonEnabled = false;
            }
            if (!(e.Node is NewItemNode))
            {
                if (e.Node.Checked)
                {
                    // A node with a parent is an item and adds its own text. A root category adds
                    // the text of every child except the placeholder.
                    if (e.Node.Parent != null)
                    {
                        AddEntry(e.Node.Text);
                    }
                    else
                    {
                        foreach (System.Windows.Forms.TreeNode child in e.Node.Nodes)
                        {
                            if (!(child is NewItemNode))
                            {
                                AddEntry(child.Text);
                            }
                        }
                    }
                }
                else
                {
                    if (e.Node.Parent != null)
                    {
                        RemoveEntry(e.Node.Text);
                    }
                    else
                    {
                        // Unchecking a category removes the text of each of its children;
                        // RemoveEntry ignores any text that has no matching list entry.
                        foreach (System.Windows.Forms.TreeNode child in e.Node.Nodes)
                        {
                            RemoveEntry(child.Text);
                        }
                    }
                }
            }
        }

        private void AddEntry(string entry)
        {
            if (updating)
            {
                return;
            }
            updating = true;
            bool allChecked;
            foreach (System.Windows.Forms.TreeNode categoryNode in tree.Nodes)
            {
                // allChecked starts true for each category and is cleared by any unchecked real
                // item. Every category is scanned, so an entry is checked wherever it appears.
                allChecked = true;
                foreach (System.Windows.Forms.TreeNode itemNode in categoryNode.Nodes)
                {
                    if (!(itemNode is NewItemNode))
                    {
                        if (itemNode.Text == entry)
                        {
                            itemNode.Checked = true;
                        }
                        if (!itemNode.Checked)
                        {
                            allChecked = false;
                        }
                    }
                }
                // The placeholder counts as a node, so Count > 1 keeps a category with a single
                // child from being auto-checked. For example, with checked items A and B plus the
                // placeholder, Count is 3 and the category is checked.
                if (allChecked && categoryNode.Nodes.Count > 1)
                {
                    categoryNode.Checked = true;
                }
            }
            // The list never gets the same text twice, yet isDirty is set even when the entry was
            // already there.
            if (!selectionList.Items.Contains(entry))
            {
                selectionList.Items.Add(entry);
            }
            updating = false;
            isDirty = true;
        }

        private void RemoveEntry(string entry)
        {
            if (updating)
            {
                return;
            }
            updating = true;
            foreach (System.Windows.Forms.TreeNode categoryNode in tree.Nodes)
            {
                foreach (System.Windows.Forms.TreeNode itemNode in categoryNode.Nodes)
                {
                    if (!(itemNode is NewItemNode) && itemNode.Text == entry)
                    {
                        // Any matching item is unchecked, and its category is unchecked too
                        // because it is no longer fully checked. Unlike AddEntry, this does not
                        // set isDirty.
                        itemNode.Checked = false;
                        categoryNode.Checked = false;
                    }
                }
            }
            selectionList.Items.Remove(entry);
            updating = false;
        }
        /// <summary>
        /// Load entries from file.
        /// </summary>
        private void LoadTree()
        {
            tree.BeginUpdate();
            tree.Nodes.Clear();

            // Created before any file is read, so the recents category is always the first root
            // node.
            recentNode = new CategoryNode(tree, Workbench.Lab.Strings.GetString("TreeListDlg.RecentEntries"));

            var fileIndex = 0;
            TreeListContainer container;

            // fileIndex counts every path, including missing ones. Categories from the first path
            // become plain TreeNodes without a placeholder, so CanEdit refuses them and OnClosed
            // does not save them. Categories from later paths become CategoryNodes with a
            // placeholder.
            foreach (var path in Workbench.Lab.PathHelper.GetListFilePaths(fileName))
            {
                if (File.Exists(path))
                {
                    // Read the xml file.
                    container = Workbench.Lab.ObjectStorage.ReadXmlFile(path, new TreeListDataSerializer()) as TreeListContainer;
                    foreach (TreeCategory category in container.Categories)
                    {
                        System.Windows.Forms.TreeNode categoryNode;
                        if (fileIndex == 0)
                        {
                            categoryNode = tree.Nodes.Add(category.Name);
                        }
                        else
                        {
                            categoryNode = new CategoryNode(tree, category.Name);
                        }
                        foreach (TreeItem item in category.Items)
                        {
                            // Items are appended after the placeholder, which stays at index 0.
                            categoryNode.Nodes.Add(item.Name);
                        }
                    }
                }
                fileIndex++;
            }
            tree.ExpandAll();
            tree.EndUpdate();
        }

        private void OnTreeBeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            // Allow normal editing for any category except the recents cat.
            e.CancelEdit = !CanEdit(e.Node) && !SpecialEdit(e.Node);
        }

        /// <summary>
        /// Returns true for CategoryNodes other than recents, for unchecked items whose parent is a
        /// CategoryNode (recents included), and for placeholders. All other nodes, including
        /// first-file categories and their items, are refused.
        /// </summary>
        private bool CanEdit(System.Windows.Forms.TreeNode nod)
        {
            if (nod == recentNode)
            {
                // Disable editing of recents category.
                return false;
            }

            if (nod is CategoryNode)
            {
                // Enable editing of all categories but recent.
                return true;
            }

            var newItem = nod as NewItemNode;

            if ((nod.Parent is CategoryNode && newItem == null && !nod.Checked) || newItem != null)
            {
                // Allow nonchecked items or the EnterNewItem item to be edited.
                return true;
            }
            // Prevent editing of checked items.
            return false;
        }

        /// <summary>
        /// Override this method and return true to enable editing controls based on
        /// individual item handling when CanEdit returns false.
        /// </summary>
        /// <param name="nod">TreeNode to consider</param>
        /// <returns>True to enable editing, false otherwise</returns>
        protected virtual bool SpecialEdit(System.Windows.Forms.TreeNode nod)
        {
            // Called only when CanEdit is false; a true result lets the label edit start anyway.
            return false;
        }

        private void OnTreeAfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            if (!Workbench.Lab.TextUtil.IsEmpty(e.Label) && !e.CancelEdit)
            {
                // If this item is the "Enter New Item" item then add a new
                // checked item and keep the "Enter New Item" item.
                if (e.Node is NewItemNode)
                {
                    // Typing into a placeholder appends a new node with that text to the same
                    // category. Checking it raises AfterCheck, which adds the entry to the list.
                    // Cancelling the edit restores the placeholder's own text so it can be used
                    // again.
                    var newItem = e.Node.Parent.Nodes.Add(e.Label);
                    newItem.Checked = true;
                    // Save the tree on close.
                    treeChanged = true;
                    e.CancelEdit = true;
                }
                // Else, accept the edit of a category or its item and force save.
                else
                {
                    // Labels of nodes outside CategoryNodes are left to the TreeView's default
                    // handling and do not set treeChanged.
                    if ((e.Node is CategoryNode) || (e.Node.Parent is CategoryNode))
                    {
                        e.CancelEdit = false;
                        treeChanged = true;
                    }
                }
            }
            else if (Workbench.Lab.TextUtil.IsEmpty(e.Label))
            {
                // An empty label is rejected, so the node keeps its old text.
                e.CancelEdit = true;
            }
        }

        private void OnNewCategoryClicked(object sender, EventArgs e)
        {
            // The constructor adds the node to the tree's roots and selects its placeholder;
            // BeginEdit then opens the new category's own name for editing.
            new CategoryNode(
                tree,
                Workbench.Lab.Strings.GetString("Label.NewCategory")).BeginEdit();
            treeChanged = true;
        }

        private void OnNewItemClicked(object sender, EventArgs e)
        {
            // Always targets the recents placeholder, whatever node is currently selected.
            var placeholder = recentNode.Nodes[0];
            placeholder.EnsureVisible();
            tree.SelectedNode = placeholder;
            placeholder.BeginEdit();
        }

        private void OnTreeAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            var selected = tree.SelectedNode;
            // Deletion is offered for CategoryNodes and their items, recents items included, but
            // never for a placeholder or the recents category itself.
            treeToolBar.DeleteButtonEnabled =
                ((selected is CategoryNode) || (selected.Parent is CategoryNode)) &&
                !(selected is NewItemNode) &&
                selected != recentNode;
            treeToolBar.EditButtonEnabled = CanEdit(selected);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Save the tree when necessary.
            if (treeChanged)
            {
                // Create a new node list...
                TreeListContainer container = new TreeListContainer();

                // Iterate through the TreeView saving
                // all the nodes under the root nodes.
                TreeCategory category;
                foreach (System.Windows.Forms.TreeNode categoryNode in tree.Nodes)
                {
                    // Only CategoryNode roots other than recents are saved. Item order and names
                    // are taken from the tree as it stands at close.
                    if (categoryNode is CategoryNode && categoryNode != recentNode)
                    {
                        // It is a category.
                        category = new TreeCategory();
                        category.Name = categoryNode.Text;
                        foreach (System.Windows.Forms.TreeNode itemNode in categoryNode.Nodes)
                        {
                            if (!(itemNode is NewItemNode))
                            {
                                // The node isn't the "Enter New Item"
                                // node, so save it.
                                TreeItem item = new TreeItem();
                                item.Name = itemNode.Text;
                                category.Items.Add(item);
                            }
                        }

                        // Add to the saved list.
                        container.Categories.Add(category);
                    }
                }

                // Save the list to file.
                if (fileName != null)
                {
                    // Nothing is written when fileName is null. Otherwise the file is written
                    // under UserAppDataPath, at the relative path given by fileName.
                    Workbench.Lab.ObjectStorage.WriteXmlFile(
                        container,
                        new TreeListDataSerializer(),
                        System.IO.Path.Combine(
                            Workbench.Lab.AppHost.UserAppDataPath,
                            fileName));
                }
            }
            base.OnClosed(e);
        }

        internal class CategoryNode : System.Windows.Forms.TreeNode
        {
            /// <summary>
            /// Each CategoryNode adds itself to the tree's roots and gets a placeholder as its
            /// first child, which it then selects. Callers rely on that to use Nodes[0] as the
            /// placeholder.
            /// </summary>
            internal CategoryNode(System.Windows.Forms.TreeView tv, string name)
                : base(name)
            {
                // Add to the tree.
                tv.Nodes.Add(this);

                // Create an initial item in the category.
                var newItem = new TreeListDialog.NewItemNode();
                this.Nodes.Add(newItem);
                newItem.EnsureVisible();
                tv.SelectedNode = newItem;
            }
        }

        internal class NewItemNode : System.Windows.Forms.TreeNode
        {
            internal NewItemNode()
            {
                // Gray text marks the placeholder as a prompt rather than a saved item.
                Text = Workbench.Lab.Strings.GetString("Label.EnterNewItem");
                ForeColor = SystemColors.GrayText;
            }
        }
    }

    /// <summary>
    /// Writes the structure that TreeListDataReader reads: a TreeListData root, Category elements
    /// with a Name attribute, and Item elements with a Value attribute.
    /// </summary>
    internal class TreeListDataWriter : System.Xml.Serialization.XmlSerializationWriter
    {
        private void WriteTreeListData(
            string n,
            string ns,
            TreeListContainer o,
            bool isNullable,
            bool needType)
        {
            // A null object writes an xsi:nil element only when isNullable is set; otherwise
            // nothing is written.
            if (o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            System.Type type;
            // With needType false, the object must be exactly this type, so a derived type throws.
            // Every nested call passes false for both flags.
            if (!needType)
            {
                type = o.GetType();
                if (type != typeof(TreeListContainer))
                {
                    throw CreateUnknownTypeException(o);
                }
            }

            WriteStartElement(n, ns, o);
            if (needType) WriteXsiType("TreeListData", "");

            System.Collections.ArrayList categories = o.Categories;
            if (categories != null)
            {
                for (int i = 0; i < categories.Count; i++)
                {
                    // Every category is written as a Category element in the empty namespace, in
                    // list order.
                    WriteCategory("Category", "", (TreeCategory)categories[i], false, false);
                }
            }
            WriteEndElement(o);
        }

        private void WriteCategory(
            string n,
            string ns,
            TreeCategory o,
            bool isNullable,
            bool needType)
        {
            if (o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            System.Type type;
            if (!needType)
            {
                type = o.GetType();
                if (type != typeof(TreeCategory))
                {
                    throw CreateUnknownTypeException(o);
                }
            }

            WriteStartElement(n, ns, o);
            if (needType) WriteXsiType("TreeCategory", "");

            WriteAttribute("Name", "", o.Name);

            System.Collections.ArrayList items = o.Items;
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    WriteItem("Item", "", (TreeItem)items[i], false, false);
                }
            }
            WriteEndElement(o);
        }

        private void WriteItem(
            string n,
            string ns,
            TreeItem o,
            bool isNullable,
            bool needType)
        {
            if (o == null)
            {
                if (isNullable) WriteNullTagLiteral(n, ns);
                return;
            }
            if (!needType)
            {
                System.Type type = o.GetType();
                if (type != typeof(TreeItem))
                {
                    throw CreateUnknownTypeException(o);
                }
            }

            WriteStartElement(n, ns, o);
            if (needType) WriteXsiType("TreeItem", "");

            // The item's Name goes into the Value attribute, which is the attribute ReadItem reads
            // back.
            WriteAttribute("Value", "", o.Name);

            WriteEndElement(o);
        }

        protected override void InitCallbacks()
        {
        }

        public void WriteDocument(object o)
        {
            // A null document becomes a nil TreeListData root. Any other object is cast to
            // TreeListContainer before it is written.
            WriteStartDocument();
            if (o == null)
            {
                WriteNullTagLiteral("TreeListData", "");
                return;
            }
            TopLevelElement();
            WriteTreeListData("TreeListData", "", ((TreeListContainer)o), true, false);
        }
    }
}
