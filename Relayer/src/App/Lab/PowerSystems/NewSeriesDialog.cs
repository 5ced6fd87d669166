/*
 * Extends the parameter dialog with a labeled spin box for the length of a new series. The label
 * is docked at the bottom and hosts the spin box as its child. OnApplyLayout sizes the label and
 * places the box just after the label's text whenever layout is applied, and the constructor calls
 * it once itself. The box starts at the given default, or at 100 when that default is not
 * positive.
 */
using System.Windows.Forms;
using Workbench.Lab;
using Dialogs;

namespace App.Lab.PowerSystems
{
  internal class NewSeriesDialog : ParameterDialogBase
  {
    private NumericUpDown lengthUpDown;
    private Label lengthLabel;

    internal NewSeriesDialog(ValueTypeParameter[] parameters, int defaultLength)
      : base(parameters)
    {
      this.lengthLabel = new Label();
      this.lengthLabel.Dock = DockStyle.Bottom;
      this.lengthLabel.FlatStyle = FlatStyle.System;
      this.lengthLabel.Text = PwrsStrings.GetString("NewSeriesDlg.Length");

      this.lengthUpDown = new NumericUpDown();
      this.lengthUpDown.Minimum = 1;
      this.lengthUpDown.Maximum = int.MaxValue;
      this.lengthUpDown.Value = defaultLength > 0 ? defaultLength : 100;
      this.lengthUpDown.Increment = 1;
      this.lengthUpDown.DecimalPlaces = 0;
      this.lengthUpDown.TabIndex = 1;

      base.SuspendLayout();

      this.Controls.Add(this.lengthLabel);
      this.lengthLabel.SendToBack();

      this.lengthLabel.Controls.Add(this.lengthUpDown);

      this.Text = PwrsStrings.GetString("NewSeriesDlg.Title");
      this.Prompt = PwrsStrings.GetString("NewSeriesDlg.Prompt");

      SizeLabelVisible = false;

      if (parameters == null)
      {
        AddSample();
      }

      OnApplyLayout();
      base.ResumeLayout();
    }

    protected override void OnApplyLayout()
    {
      base.OnApplyLayout();

      // The null check covers layout calls made before the constructor has created the label.
      if (this.lengthLabel != null)
      {
        int h = this.lengthLabel.Font.Height;

        // The label is two and a half font heights tall. For example, a 13-pixel font gives 65 / 2
        // = 32 pixels under integer division.
        this.lengthLabel.Height = h * 5 / 2;
        this.lengthLabel.TabIndex = 3;
        this.lengthUpDown.SetBounds(this.MeasureText(this.lengthLabel.Text).Width, h - 3, this.BaseFontWidth * 6 + SystemInformation.VerticalScrollBarWidth, this.lengthUpDown.Height);
      }
    }

    public int Length
    {
      // The spin box holds whole numbers up to Int32.MaxValue.
      get { return (int)this.lengthUpDown.Value; }
    }
  }
}
