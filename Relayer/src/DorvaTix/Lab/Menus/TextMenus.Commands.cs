using System;
using System.Windows.Forms;

using MenuReaders.Lab.Forms;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// The command dispatch of TextMenus and the handlers of its three hosted boxes.
	/// </summary>
	internal partial class TextMenus
	{
        /// <summary>
        /// Runs the command; the item's Index is its TextCommand (the command set keeps the enum
        /// order).
        /// </summary>
        protected override void CommandExecute(CommandEventArgs e)
        {
            bool up = GetCommand(TextCommand.CmdEditSearchUp).Checked;
            switch((TextCommand)e.GetItem().Index)
            {
                case TextCommand.CmdEditFind:
                    // The find box takes the query; Enter there searches.
                    widFindWhatCtrl.Focus();
                    break;
                case TextCommand.CmdEditFindNext:
                    PerformSearch(up);
                    break;
                case TextCommand.WidFindWhatCtrl:
                case TextCommand.WidReplaceWithCtrl:
                case TextCommand.WidGoToTextBox:
                    e.GetItem().HostControl.Focus();
                    break;
                case TextCommand.CmdEditMatchCase:
                case TextCommand.CmdEditWholeWord:
                    e.GetItem().Checked = !e.GetItem().Checked;
                    break;
                case TextCommand.CmdEditSearchUp:
                case TextCommand.CmdEditSearchDown:
                    // The two directions are radio items: exactly one is checked.
                    GetCommand(TextCommand.CmdEditSearchUp).Checked = e.GetItem().Index == (int)TextCommand.CmdEditSearchUp;
                    GetCommand(TextCommand.CmdEditSearchDown).Checked = e.GetItem().Index == (int)TextCommand.CmdEditSearchDown;
                    break;
                case TextCommand.CmdEditReplace:
                    PerformReplace();
                    break;
                case TextCommand.CmdEditReplaceAll:
                    PerformReplaceAll();
                    break;
                case TextCommand.CmdEditGoTo:
                    if(!PerformGoTo())
                        widGoToTextBox.Focus();
                    break;
                case TextCommand.CmdFormatWordWrap:
                    textBox.WordWrap = !textBox.WordWrap;
                    GetCommand(TextCommand.CmdFormatWordWrap).Checked = textBox.WordWrap;
                    break;
                case TextCommand.CmdEditInsDate:
                    textBox.InsertText(DateTime.Now.ToString());
                    break;
                case TextCommand.CmdFilePrint:
                    if(pdlgPrint.ShowDialog() == DialogResult.OK)
                        printDoc.Print();
                    break;
                case TextCommand.CmdFilePageSetup:
                    pdlgPageSetup.ShowDialog();
                    break;
                case TextCommand.CmdEditCharCode:
                    // The code of the character after the caret goes to the status bar.
                    if(textBox.SelectionStart < textBox.TextLength)
                        window.StatusText = String.Format("U+{0:X4}", (int)textBox.Text[textBox.SelectionStart]);
                    break;
            }
        }

        /// <summary>
        /// Replaces every match of the find box in the whole text, from the start, with the
        /// replace box's text.
        /// </summary>
        private void PerformReplaceAll()
        {
            string searchText = cueBanners.GetUserText(widFindWhatCtrl);
            if(searchText.Length == 0)
            {
                widFindWhatCtrl.Focus();
                return;
            }
            string replaceText = cueBanners.GetUserText(widReplaceWithCtrl);
            RichTextBoxFinds verb = RichTextBoxFinds.None;
            if(GetCommand(TextCommand.CmdEditMatchCase).Checked)
                verb |= RichTextBoxFinds.MatchCase;
            if(GetCommand(TextCommand.CmdEditWholeWord).Checked)
                verb |= RichTextBoxFinds.WholeWord;
            dontCacheEditText = true;
            int pos = 0;
            while(pos < textBox.TextLength && (pos = textBox.Find(searchText, pos, textBox.TextLength, verb)) >= 0)
            {
                textBox.Select(pos, searchText.Length);
                textBox.SelectedText = replaceText;
                // The search goes on after the inserted text, so a replacement that contains the
                // search text is not replaced again.
                pos += replaceText.Length;
            }
            dontCacheEditText = false;
            if(!widReplaceWithCtrl.Items.Contains(replaceText))
                widReplaceWithCtrl.Items.Insert(0, replaceText);
        }

        /// <summary>
        /// A hosted box gets focus: its text is selected, so typing replaces the last query.
        /// </summary>
        private void OnTextControlGotFocus(object sender, EventArgs e)
        {
            ((ComboBox)sender).SelectAll();
        }

        /// <summary>
        /// A hosted box loses focus: its selection is dropped.
        /// </summary>
        private void OnTextControlLeave(object sender, EventArgs e)
        {
            ((ComboBox)sender).SelectionLength = 0;
        }
	}
}
