using System;
using System.Windows.Forms;
using System.Xml.XPath;
namespace Dialogs {
    using System.Drawing;
    using Workbench.Lab;
    /// <summary>
    /// Lets the user pick one or more items from a list.
    /// </summary>
    public class ListPickerDialog : BaseDialog {
        private ListBox listBox;
        private bool allowEmpty;
        /// <summary>
        /// Creates the dialog.
        /// </summary>
        public ListPickerDialog() {
            // The list fills the client area left over by the OK/Cancel buttons; BringToFront
            // makes it dock last so it does not sit under them.
            listBox=new ListBox();
            listBox.Dock=DockStyle.Fill;
            listBox.TabIndex=1;
            listBox.DoubleClick+=ListBoxDoubleClick;
            listBox.SelectedIndexChanged+=UpdateAcceptButton;
            SuspendLayout();
            SetOkCancelButtons(string.Empty,Strings.GetString("Label.Open"));
            Controls.Add(listBox);
            ContentSize=new Size(30,10);
            OnApplyLayout();
            listBox.BringToFront();
            ResumeLayout();
            // Sets the initial enabled state of the accept button, which stays disabled until an
            // item is selected unless AllowEmpty is true.
            UpdateAcceptButton(null,EventArgs.Empty);
        }
        private void UpdateAcceptButton(object sender,EventArgs e) {
            ((Button)AcceptButton).Enabled=allowEmpty || listBox.SelectedItems.Count!=0;
        }
        private void ListBoxDoubleClick(object sender,EventArgs e) {
            // Exactly one selected item is needed.
            if(listBox.SelectedItems.Count==1) {
                AcceptButton.PerformClick();
            }
        }
        /// <summary>
        /// Gets/sets the property of the items that is shown in the list.
        /// </summary>
        public string DisplayMember {
            get {
                return listBox.DisplayMember;
            }
            set {
                listBox.DisplayMember=value;
            }
        }
        /// <summary>
        /// Indicates whether the dialog can be accepted without a selected item.
        /// </summary>
        public bool AllowEmpty {
            get {
                return allowEmpty;
            }
            set {
                allowEmpty=value;
                // Turning AllowEmpty off again does not restore a selection mode; ChooseItem and
                // ChooseItems set their own mode on each call.
                if(value) {
                    listBox.SelectionMode=SelectionMode.None;
                }
                UpdateAcceptButton(null,EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets/sets the text displayed on the default button.
        /// </summary>
        public string AcceptButtonText {
            get {
                return ((Button)AcceptButton).Text;
            }
            set {
                ((Button)AcceptButton).Text=value;
            }
        }
        /// <summary>
        /// Shows the dialog to prompt user to select one of the specified data items.
        /// </summary>
        /// <param name="data">The items for the ListBox to show.</param>
        /// <param name="preferred">If not null, this item will be selected.</param>
        /// <returns>Null if user clicked Cancel, otherwise the selected item.</returns>
        public object ChooseItem(object[] data,object preferred) {
            // The mode must be set before loading and selecting, because AllowEmpty may have left
            // it at None, where any selected index throws.
            listBox.SelectionMode=SelectionMode.One;
            LoadItems(data);
            if(preferred!=null) {
                // If the preferred item is not in the list, IndexOf returns -1 and nothing is
                // selected.
                listBox.SelectedIndex=listBox.Items.IndexOf(preferred);
            } else if(listBox.Items.Count==1) {
                listBox.SelectedIndex=0;
            } else {
                listBox.SelectedIndex=-1;
            }
            if(ShowDialog()==DialogResult.OK) {
                return listBox.SelectedItem;
            }
            return null;
        }
        /// <summary>
        /// Shows the dialog to prompt user to select any number of the specified data items.
        /// </summary>
        /// <param name="data">The items for the ListBox to show.</param>
        /// <returns>Null if user clicked Cancel, otherwise the selected items.</returns>
        public object[] ChooseItems(object[] data) {
            listBox.SelectionMode=SelectionMode.MultiExtended;
            LoadItems(data);
            if(listBox.Items.Count==1) {
                listBox.SelectedIndex=0;
            } else {
                listBox.SelectedIndex=-1;
            }
            if(ShowDialog()==DialogResult.OK) {
                // On OK with no selection, which only AllowEmpty permits, this returns an empty
                // array rather than null.
                object[] items=new object[listBox.SelectedItems.Count];
                listBox.SelectedItems.CopyTo(items,0);
                return items;
            }
            return null;
        }
        internal void LoadItems(object[] data) {
            listBox.Items.Clear();
            listBox.Items.AddRange(data);
        }
    }
}
