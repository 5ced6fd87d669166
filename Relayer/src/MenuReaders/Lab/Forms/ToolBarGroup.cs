/*
 * Turns a ToolBandInfo into a fixed array of CommandButtons, one per item in the same order, with
 * each item's name resolved against the command set through CommandMainMenu.ResolveCommand. The
 * band's name and alignment are copied unchanged.
 */
using System.Windows.Forms;
using Workbench.Lab;


namespace MenuReaders.Lab.Forms {
    internal class ToolBarGroup {
        internal readonly string Name;
        internal readonly CommandButton[] Buttons;
        internal readonly ToolBarSide Alignment;

        internal ToolBarGroup(ToolBandInfo toolSet, CommandSet cmdSet) {
            this.Name = toolSet.Name;
            this.Buttons = new CommandButton[toolSet.Items.Length];
            this.Alignment = toolSet.Alignment;
            for (int i = 0; (i < toolSet.Items.Length); i++) {
                ToolBandItem btn = toolSet.Items[i];
                ActionItem cmd = CommandMainMenu.ResolveCommand(btn.Name, cmdSet);
                CommandButton cfgBtn = new CommandButton(btn, cmd, cmdSet);
                this.Buttons[i] = cfgBtn;
            }
        }
    }

}
