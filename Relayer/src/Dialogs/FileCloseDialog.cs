/*
 * Shows a list of items, all preselected in multi-select modes, with a prompt and Yes, No and
 * Cancel buttons. Callers set their own button labels through ShowItemsPrompt. When the form
 * closes, the list's selection is copied into a flag array, which GetSelectedStates returns after
 * ShowDialog ends.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Workbench.Lab;
using Dialogs;

namespace Dialogs
{
	/// <summary>
	/// Ask which items of a list to process, with yes/no/cancel buttons.
	/// </summary>
	internal class FileCloseDialog:BaseDialog
	{
		Button		yesButton;
		Button		noButton;
		ListBox		listBox;
		/// <summary>
		/// One flag per list item, filled on closing. It stays null until the dialog has closed
		/// once.
		/// </summary>
		bool[]		selectedItems;

		public FileCloseDialog()
		{
			listBox=new ListBox();
			SuspendLayout();
			listBox.Dock=DockStyle.Fill;
			listBox.SelectionMode=SelectionMode.MultiExtended;
			listBox.TabIndex=4;

			noButton=new Button();
			noButton.DialogResult=DialogResult.No;

			yesButton=new Button();
			yesButton.DialogResult=DialogResult.Yes;

			Button cancelButton=new Button();
			cancelButton.DialogResult=DialogResult.Cancel;
			cancelButton.Text=Strings.GetString("Label.Cancel");

			AcceptButton=yesButton;
			CancelButton=cancelButton;

			Controls.Add(listBox);

			// Setup text...
			Text=Application.ProductName;
			// Placeholder prompt text. ShowItemsPrompt replaces it before the dialog is shown.
			SetButtons("Prompt", yesButton, noButton, cancelButton);

			// Brought to the front so the Fill list docks last, inside the space left by the top
			// prompt label.
			listBox.BringToFront();

			ContentSize=new Size(35, 9);
			OnApplyLayout();

			ResumeLayout();
		}

		#region Variables and Properties

		public SelectionMode ItemSelectionMode
		{
			get
			{
				return listBox.SelectionMode;
			}
			set
			{
				listBox.SelectionMode=value;
			}
		}

		#endregion	// Variables and Properties

		#region Methods

		public DialogResult ShowSavePrompt(object[] objects)
		{
			return ShowItemsPrompt(objects, "ShortFileName", Strings.GetString("FileCloseDlg.Prompt"),
				Strings.GetString("Label.Save"), Strings.GetString("Label.DontSave"));
		}

		/// <summary>
		/// Show a list of files and a prompt.
		/// </summary>
		public DialogResult ShowItemsPrompt(object[] objects,
			string displayMember, string prompt,
			string yesLabel, string noLabel)
		{
			listBox.Items.Clear();
			listBox.DisplayMember=displayMember;
			listBox.Items.AddRange(objects);
			// Single-selection modes are skipped because SetSelected would replace the selection
			// for each item.
			if (listBox.SelectionMode==SelectionMode.MultiSimple
				|| listBox.SelectionMode==SelectionMode.MultiExtended)
			{
				for (int i=0; i<objects.Length; i++)
				{
					listBox.SetSelected(i, true);
				}
			}

			// An empty label falls back to the standard Yes or No text.
			if (TextUtil.IsEmpty(yesLabel))
			{
				yesButton.Text=Strings.GetString("Label.Yes");
			}
			else
			{
				yesButton.Text=yesLabel;
			}
			if (TextUtil.IsEmpty(noLabel))
			{
				noButton.Text=Strings.GetString("Label.No");
			}
			else
			{
				noButton.Text=noLabel;
			}
			Prompt=prompt;
			return base.ShowDialog();
		}
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing (e);
			// Captured while closing, because the list's selection can no longer be read once the
			// form has gone.
			selectedItems=new bool[listBox.Items.Count];
			for (int i=0; i<listBox.SelectedIndices.Count; i++)
			{
				selectedItems[listBox.SelectedIndices[i]]=true;
			}
		}
		public bool[] GetSelectedStates()
		{
			return selectedItems;
		}
		#endregion	// Methods
	}
}
