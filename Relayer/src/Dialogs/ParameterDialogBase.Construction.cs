/*
 * Builds the parameter dialog's controls, fills the list with copies of the given parameters and
 * keeps the OK button's enabled state in step with the list. Each list row shows a parameter's
 * name and type code and keeps the ValueTypeParameter itself in its Tag. A ColumnEditorBinder
 * places the type combo box over the second column, while names are edited through the list's own
 * label editing. Adding and removing rows both report through OnParametersChanged, and the
 * constructor ends with UpdateSizeLabel so the size line matches the initial rows.
 */
using System;
using System.Windows.Forms;
using Workbench.Lab;
using MenuReaders.Lab.Forms;

namespace Dialogs
{
    /// <summary>
    /// Controls and construction of the parameter dialog: a list of parameters with their name
    /// (edited in place) and value type (chosen in a combo box over the selected row), the total
    /// struct size below, and Add, Remove, OK and Cancel buttons.
    /// </summary>
    public partial class ParameterDialogBase
    {
        /// <summary>
        /// The value types the combo box offers, in this order; a parameter's type is shown by its
        /// TypeCode name.
        /// </summary>
        private static readonly TypeCode[] ValueTypes = new TypeCode[] {
            TypeCode.Boolean, TypeCode.Char, TypeCode.SByte, TypeCode.Byte,
            TypeCode.Int16, TypeCode.UInt16, TypeCode.Int32, TypeCode.UInt32,
            TypeCode.Int64, TypeCode.UInt64, TypeCode.Single, TypeCode.Double, TypeCode.Decimal };

        /// <summary>
        /// The dialog edits copies, so the given parameters stay unchanged when it is cancelled.
        /// </summary>
        public ParameterDialogBase(ValueTypeParameter[] parameters)
        {
            sizeLabel = new Label();
            sizeLabel.Dock = DockStyle.Bottom;
            sizeLabel.FlatStyle = FlatStyle.System;
            parameterList = new ReorderableListView();
            parameterList.Dock = DockStyle.Fill;
            parameterList.LabelEdit = true;
            parameterList.TabIndex = 1;
            parameterList.Columns.Add(Strings.GetString("Label.Name"), 150, HorizontalAlignment.Left);
            parameterList.Columns.Add(Strings.GetString("Label.Type"), 100, HorizontalAlignment.Left);
            parameterList.AfterLabelEdit += new LabelEditEventHandler(OnParameterAfterLabelEdit);
            parameterList.SelectedIndexChanged += new EventHandler(OnParameterSelectionChanged);
            typeComboBox = new ComboBox();
            typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (TypeCode code in ValueTypes)
            {
                typeComboBox.Items.Add(code);
            }
            typeComboBox.SelectedIndexChanged += new EventHandler(OnTypeSelected);
            // Column 0 gets no editor control (null) because names use LabelEdit; column 1 uses
            // the type combo box.
            columnEditor = new ColumnEditorBinder(parameterList, new Control[] { null, typeComboBox });

            Button addButton = new Button();
            addButton.Text = Strings.GetString("Label.Add");
            addButton.Click += new EventHandler(OnAddClicked);
            Button removeButton = new Button();
            removeButton.Text = Strings.GetString("Label.Remove");
            removeButton.Click += new EventHandler(OnRemoveClicked);
            Button okButton = new Button();
            okButton.DialogResult = DialogResult.OK;
            okButton.Text = Strings.GetString("Label.OK");
            Button cancelButton = new Button();
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Text = Strings.GetString("Label.Cancel");

            // Layout stays suspended while buttons and controls are added. BringToFront puts the
            // Fill-docked list at the front of the z-order, so it is docked last and takes the
            // space left above the bottom-docked size label.
            SuspendLayout();
            SetButtons(string.Empty, addButton, removeButton, okButton, cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.Add(parameterList);
            Controls.Add(sizeLabel);
            ContentSize = new System.Drawing.Size(40, 12);
            OnApplyLayout();
            parameterList.BringToFront();
            ResumeLayout();

            // A null array leaves the list empty; each given parameter is added as a Duplicate.
            if (parameters != null)
            {
                foreach (ValueTypeParameter parameter in parameters)
                {
                    AddItem(parameter.Duplicate());
                }
            }
            UpdateSizeLabel();
        }

        private ListViewItem AddItem(ValueTypeParameter parameter)
        {
            ListViewItem item = new ListViewItem(new string[] { parameter.Name, parameter.TypeCode.ToString() });
            // The row carries its parameter in Tag so later handlers can read it back from the
            // selected item.
            item.Tag = parameter;
            parameterList.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Adds a parameter with a free name ("Value1", "Value2", ...) and selects it.
        /// </summary>
        public ListViewItem AddSample()
        {
            // With three rows where Value4 already exists, n starts at 4 and the first free name
            // found is Value5.
            int n = parameterList.Items.Count + 1;
            while (FindItem("Value" + n, null) != null)
            {
                n++;
            }
            ListViewItem item = AddItem(new ValueTypeParameter("Value" + n, TypeCode.Double));
            // Clearing the selection first leaves the new row as the only selected and focused
            // one.
            parameterList.SelectedItems.Clear();
            item.Selected = true;
            item.Focused = true;
            OnParametersChanged(this, EventArgs.Empty);
            // A new row means the list is no longer empty, so OK is enabled.
            if (AcceptButton != null)
            {
                ((Button)AcceptButton).Enabled = true;
            }
            return item;
        }

        private void OnRemoveClicked(object sender, EventArgs e)
        {
            parameterList.RemoveSelected();
            // The combo box is hidden because the row it was over may have been removed.
            typeComboBox.Visible = false;
            // After the change is reported, OK stays enabled only while rows remain or AllowEmpty
            // is set.
            OnParametersChanged(sender, e);
            ((Button)AcceptButton).Enabled = parameterList.Items.Count != 0 || this.AllowEmpty;
        }
    }
}
