/*
 * A main menu that takes its identifier from a menu group's name and builds its items from that
 * group's menus and a command set.
 */
using System.Windows.Forms;

namespace MenuReaders.Lab.Forms {
	internal sealed partial class CommandMainMenu : MainMenu {
		private string id;

		public CommandMainMenu(MenuGroup menuSet, CommandSet cmdSet) {
			this.id = menuSet.Name;
			FillMenu(cmdSet, this, menuSet.Menus, true);
		}

		public string Id {
			get {
				return this.id;
			}
		}

		/// <summary>
		/// Looks the name up in the given set first and uses ActionItem.FindItem only when that
		/// gives null.
		/// </summary>
		internal static ActionItem ResolveCommand(string id, CommandSet defaultSet) {
			ActionItem command = defaultSet.GetCommandByName(id);
			if(command == null) {
				command = ActionItem.FindItem(id);
			}
			return command;
		}
	}
}
