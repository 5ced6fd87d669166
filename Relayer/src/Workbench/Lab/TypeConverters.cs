/*
 * Property-grid editors that open modal dialogs to edit string lists on a BuildOptions object. The
 * namespace editor uses a tree-list dialog. The file and assembly editors share EditValueBase and
 * differ only in their dialog, title and folder-list file. A change is reported only when the user
 * confirms with OK and the list was actually modified. In that case the grid is notified and the
 * active editor is marked modified.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Specialized;
using System.Drawing.Design;
using System.Windows.Forms;

using Dialogs;

namespace Workbench.Lab
{
	/// <summary>
	/// Edit the list of imported namespaces.
	/// </summary>
	internal class ImportsUITypeEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(
			ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context,
			IServiceProvider provider, object value)
		{
			// Any other edited object gets its value back untouched, without showing a dialog.
			BuildOptions opts=context.Instance as BuildOptions;
			if (opts!=null)
			{
				TreeListDialog dlg=new TreeListDialog();
				dlg.Text=string.Format(
					Strings.GetString("NsImportDlg.Title"),
					context.PropertyDescriptor.DisplayName);

				dlg.FileName=@"data\namespaces.xml";
				dlg.Prompt=Strings.GetString("NsImportDlg.Prompt");

				StringCollection result=dlg.EditEntries(
					value as StringCollection);
				if (dlg.DialogResult==DialogResult.OK
					&& dlg.IsDirty)
				{
					context.OnComponentChanged();

					AppHost.ActiveEditor.Modified = true;
				}

				return result;
			}
			return value;
		}
	}

	/// <summary>
	/// Edit a file list.
	/// </summary>
	internal class FileRefUITypeEditor:UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(
			ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(
			ITypeDescriptorContext context,
			IServiceProvider provider, object value)
		{
			// The using block disposes the dialog after EditValueBase returns its result.
			using (FileListDialog frm=new FileListDialog())
				return EditValueBase(frm, context, value,
					Strings.GetString("FileRefDlg.Title"),
					@"data\filefolders.dat");
		}

		/// <summary>
		/// Main edit logic.
		/// </summary>
		/// <param name="frm">A <see cref="FileListDialog"/> object.</param>
		/// <param name="context">The type descriptor context.</param>
		/// <param name="value">A <see cref="StringCollection"/> object.</param>
		/// <param name="titleFormat">The format string of the title.</param>
		/// <param name="folderList">A file name.</param>
		/// <returns>A <see cref="StringCollection"/> object.</returns>
		protected static object EditValueBase(FileListDialog frm,
			ITypeDescriptorContext context,
			object value, string titleFormat, string folderList)
		{
			BuildOptions opts=context.Instance as BuildOptions;
			if (opts!=null)
			{
				frm.Text=string.Format(titleFormat,
					context.PropertyDescriptor.DisplayName);

				frm.FolderListPath=folderList;
				// Used by the dialog to store files under the project file's folder as relative
				// names.
				frm.DocumentDir=Path.GetDirectoryName(opts.FileName);

				StringCollection result=frm.EditFileList(
					value as StringCollection);
				// EditFileList refills a non-null collection in place, so the same instance can
				// come back changed. OnComponentChanged is what signals the edit.
				if (frm.DialogResult==DialogResult.OK
					&& frm.IsDirty)
				{
					context.OnComponentChanged();

					// Only the assembly-reference editor's dialog also sets the references flag.
					if (frm is AsmRefDialog)
					{
						opts.referencesDirty=true;
					}

					AppHost.ActiveEditor.Modified = true;
				}

				return result;
			}
			return value;
		}
	}

	/// <summary>
	/// Edit a reference list.
	/// </summary>
	internal class AsmRefUITypeEditor:FileRefUITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context,
			IServiceProvider provider, object value)
		{
			// Reuses the file-list flow with the assembly dialog, which adds .NET-directory
			// handling and its own folder file.
			using (AsmRefDialog frm=new AsmRefDialog())
				return EditValueBase(frm, context, value,
					Strings.GetString("AsmRefDlg.Title"),
					@"data\asmfolders.dat");
		}
	}
}
