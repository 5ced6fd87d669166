/*
 * Lets a property grid edit an array of ValueTypeParameter in a modal ParameterDialogBase. OK
 * returns the dialog's edited copies; any other result returns the value that was passed in.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Workbench.Lab;
using Dialogs;

namespace App.Lab.PowerSystems
{
  internal class QazArgsEditor : UITypeEditor
  {
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
    {
      // A value that is not a ValueTypeParameter array arrives as null, and the dialog then starts
      // with an empty list.
      return EditArgs(value as ValueTypeParameter[]);
    }

    internal static object EditArgs(ValueTypeParameter[] value)
    {
      // Cancel returns the original parameters unchanged.
      using (ParameterDialogBase gd = new ParameterDialogBase(value))
      {
        // The struct size line is hidden in this editor.
        gd.SizeLabelVisible = false;

        if (gd.ShowDialog() == DialogResult.OK)
        {
          return gd.GetParameters();
        }
      }

      return value;
    }
  }
}
