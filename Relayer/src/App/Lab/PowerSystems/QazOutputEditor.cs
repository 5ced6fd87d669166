using System;
using System.ComponentModel;
using System.Drawing.Design;
using Dialogs;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Provides a user interface for editing an array of <c>StringPair</c> instances.
	/// </summary>
	class QazOutputEditor : UITypeEditor
	{
		/// <summary>
		/// Overridden. Returns the value of <c>EditStyle</c>.
		/// </summary>
		/// <returns>A <c>UITypeEditorEditStyle</c>.</returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the property grid show an ellipsis button that calls EditValue.
			return UITypeEditorEditStyle.Modal;
		}
		
		/// <summary>
		/// Overridden. Displays a modal dialog box that allows the user to edit the
		/// <c>StringPair</c> array using a user interface.
		/// </summary>
		/// <returns>The edited <c>StringPair</c> array, or the original value if editing was cancelled.</returns>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// A value that is not a StringPair array reaches the dialog as null.
			return EditStringPairs(value as StringPair[]);
		}

		internal static object EditStringPairs(StringPair[] value)
		{
			CollectionEditorDialog dialog = new CollectionEditorDialog();
			StringPair[] sp = dialog.EditArray(value, PwrsStrings.GetString("OutputDlg.Title"), PwrsStrings.GetString("OutputDlg.Prompt")) as StringPair[];

			// A null result means the dialog was cancelled, so the caller gets the original array
			// back unchanged.
			if (sp != null)
			{
				return sp;
			}
		
			return value;
		}
	}
}
