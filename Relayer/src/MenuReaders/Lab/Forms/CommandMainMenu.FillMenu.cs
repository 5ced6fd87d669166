using System.Windows.Forms;

namespace MenuReaders.Lab.Forms {
	internal sealed partial class CommandMainMenu {
		/// <summary>
		/// Fills a menu with one <see cref="CommandMenuItem"/> per definition, submenus included.
		/// A definition with an Id is bound to that command; one without (a popup title or a
		/// separator) gets no command.
		/// </summary>
		internal static void FillMenu(CommandSet cmdSet, Menu menu, MenuItemConfig[] items, bool isMainMenu) {
			if(items == null) {
				return;
			}
			for(int i = 0; i < items.Length; i++) {
				MenuItemConfig mi = items[i];
				ActionItem cmd = null;
				if(!string.IsNullOrEmpty(mi.Name)) {
					cmd = ResolveCommand(mi.Name, cmdSet);
				}
				CommandMenuItem item = new CommandMenuItem(mi, cmd, isMainMenu);
				menu.MenuItems.Add(item);
				FillMenu(cmdSet, item, mi.Menus, isMainMenu);
			}
		}
	}
}
