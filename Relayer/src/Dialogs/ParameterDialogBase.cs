/*
 * Hosts an editable list of value-type parameters in which each row carries its ValueTypeParameter
 * in the row's Tag. Names are edited in place on the list. Types are picked through a combo box
 * that the column editor binder fills when exactly one row is selected. Each accepted rename or
 * type change is written to the tagged parameter, and the size label is recomputed from the
 * TypeCodes of all rows. On an OK close the tags are copied in row order into the array that
 * GetParameters returns.
 */
using System;
using System.Windows.Forms;
using Workbench.Lab;
using MenuReaders.Lab.Forms;

namespace Dialogs
{
    public partial class ParameterDialogBase : BaseDialog
    {
        private System.Windows.Forms.Label sizeLabel;
        private MenuReaders.Lab.Forms.ReorderableListView parameterList;
        private MenuReaders.Lab.Forms.ColumnEditorBinder columnEditor;

        private System.Windows.Forms.ComboBox typeComboBox;

        private Workbench.Lab.ValueTypeParameter[] parameters;
        private bool allowEmpty;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            NativeMethods.SetExplorerTheme(parameterList);
        }

        /// <summary>
        /// On each visibility change the accept button is enabled only when the list has at least
        /// one row or AllowEmpty is true, so an empty list with AllowEmpty false cannot be
        /// accepted.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            ((Button)base.AcceptButton).Enabled = parameterList.Items.Count != 0 || this.AllowEmpty;
        }

        private void OnParametersChanged(object sender, EventArgs e)
        {
            // Only the size total is refreshed here; row text and parameter objects are left as
            // they are.
            UpdateSizeLabel();
        }

        private void OnAddClicked(object sender, EventArgs e)
        {
            // The returned item's label edit starts at once, so the first name typed for a new row
            // passes through the uniqueness check in OnParameterAfterLabelEdit.
            AddSample().BeginEdit();
        }

        /// <summary>
        /// Finds another item with the given parameter name.
        /// </summary>
        private ListViewItem FindItem(string name, ListViewItem excludedItem)
        {
            // Names are compared with string equality, so the match is exact and case-sensitive.
            // The first match other than excludedItem is returned. Excluding the edited row lets a
            // row be renamed to its own current name.
            foreach (ListViewItem item in parameterList.Items)
            {
                if (item != excludedItem && item.Text == name)
                {
                    return item;
                }
            }
            return null;
        }

        private void OnParameterAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            ListViewItem t = parameterList.Items[e.Item];
            // Any other outcome, a cancelled edit or a label for which TextUtil.IsEmpty is true,
            // rejects the edit, so the old name stays.
            if (t != null && !e.CancelEdit && !TextUtil.IsEmpty(e.Label))
            {
                // For example, renaming row "b" to "a" while another row is named "a" shows the
                // warning and cancels, so "b" keeps its name.
                if (FindItem(e.Label, t) != null)
                {
                    AppHost.ShowWarning(Strings.GetString("Error.NonUniqueName"));
                    e.CancelEdit = true;
                }
                else
                {
                    // A row whose Tag is not a ValueTypeParameter still takes the new label, but
                    // no parameter object is updated.
                    ValueTypeParameter parameter = t.Tag as ValueTypeParameter;
                    if (parameter != null)
                    {
                        parameter.Name = e.Label;
                    }
                }
            }
            else
            {
                e.CancelEdit = true;
            }
        }

        private void OnTypeSelected(object sender, EventArgs e)
        {
            ListViewItem t = parameterList.SelectedItems[0];
            // Because of the Focused check, a selection change made while the combo box lacks
            // focus does not touch the parameter or the row text; only the size label is
            // refreshed.
            if (t != null && typeComboBox.Focused)
            {
                ValueTypeParameter parameter = t.Tag as ValueTypeParameter;
                if (parameter != null)
                {
                    // SelectedItem is unboxed as a TypeCode, so the combo box items must be boxed
                    // TypeCode values. The second column then shows that value's name.
                    parameter.TypeCode = (TypeCode)typeComboBox.SelectedItem;
                }
                t.SubItems[1].Text = typeComboBox.SelectedItem.ToString();
            }
            UpdateSizeLabel();
        }

        private void OnParameterSelectionChanged(object sender, EventArgs e)
        {
            if (parameterList.SelectedItems.Count == 1)
            {
                ListViewItem t = parameterList.SelectedItems[0];
                // The name column gets null and the type column gets the parameter's TypeCode. Any
                // other count of selected rows hides the type box.
                columnEditor.SetValues(new object[]
                {
                    null,
                    (t.Tag as ValueTypeParameter).TypeCode
                });
            }
            else
            {
                typeComboBox.Visible = false;
            }
            ((Button)base.AcceptButton).Enabled = parameterList.Items.Count != 0 || this.AllowEmpty;
        }

        /// <summary>
        /// Compute total struct size and display it in the label.
        /// </summary>
        private void UpdateSizeLabel()
        {
            // Rows without a ValueTypeParameter tag add nothing. For example, if SizeOf gave 4 and
            // 2 for two rows, the total is 6. A total of 26 is passed to the format as 26 and as
            // the uppercase hex text "1A".
            int totalSize = 0;
            ValueTypeParameter parameter;
            foreach (ListViewItem item in parameterList.Items)
            {
                parameter = item.Tag as ValueTypeParameter;
                if (parameter != null)
                {
                    totalSize += TypeCodeInfo.SizeOf(parameter.TypeCode);
                }
            }
            sizeLabel.Text = String.Format(Strings.GetString("StructDlg.StructSize"), totalSize, totalSize.ToString("X"));
        }

        protected override void OnClosed(EventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // The array is built only on OK, in the list's current row order, before
                // base.OnClosed runs. A row without a ValueTypeParameter tag yields a null entry.
                parameters = new ValueTypeParameter[parameterList.Items.Count];
                for (int i = 0; i < parameters.Length; i++)
                {
                    parameters[i] = parameterList.Items[i].Tag as ValueTypeParameter;
                }
            }
            base.OnClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The small image list is disposed with the dialog. base.Dispose sits in
                    // finally, so it still runs if this call throws.
                    parameterList.SmallImageList.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Returns the array from the most recent OK close. A cancelled close leaves the previous
        /// value in place.
        /// </summary>
        public Workbench.Lab.ValueTypeParameter[] GetParameters()
        {
            return parameters;
        }

        /// <summary>
        /// True when the label containing the total struct size is visible.
        /// </summary>
        public bool SizeLabelVisible
        {
            get { return sizeLabel.Visible; }
            set { sizeLabel.Visible = value; }
        }

        /// <summary>
        /// True when the dialog may be accepted without any entries.
        /// </summary>
        public bool AllowEmpty
        {
            // The flag is read only when visibility or the selection changes, so setting it does
            // not update the accept button by itself.
            get { return this.allowEmpty; }
            set { this.allowEmpty = value; }
        }

    }
}
