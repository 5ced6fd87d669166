/*
 * Builds a context menu from a named menu group, filling its items from the group's menus against
 * a command set, and brings the native menu items up to date each time it pops up.
 */
using System;
using System.Windows.Forms;


namespace MenuReaders.Lab.Forms {
    internal sealed class CommandContextMenu : ContextMenu {
        public CommandContextMenu(MenuGroup menuSet, CommandSet cmdSet) {
            id = menuSet.Name;
            CommandMainMenu.FillMenu(cmdSet, this, menuSet.Menus, false);
        }

        public CommandContextMenu() : base() {
        }

        public string Id {
            get {
                return id;
            }
        }

        protected override void OnPopup(EventArgs e) {
            base.OnPopup(e);
            CommandMenuItem.UpdateNativeMenu(this, false);
        }

        string id;
    }

}
