/*
 * One node of a menu tree read and written with XmlSerializer. Its child menus are repeated "Menu"
 * elements, and the name, caption and flags are attributes that are left out while they equal
 * their declared defaults.
 */
using System.Xml.Serialization;

namespace MenuReaders.Lab.Forms {
	public class MenuItemConfig {
		private int mergeOrder;
		private bool defaultItem;
		private bool radioCheck;
		/// <summary>
		/// Starts empty rather than null, so a node with no children can be walked straight away.
		/// </summary>
		private MenuItemConfig[] menus = new MenuItemConfig[0];
		private string name = "";
		private string caption = "";

		public MenuItemConfig() {}

		[XmlElement("Menu")]
		public MenuItemConfig[] Menus {
			get {
				return this.menus;
			}
			set {
				this.menus = value;
			}
		}

		/// <summary>
		/// A null array and an empty array both count as having no children.
		/// </summary>
		private bool HasMenus() {
			if(this.menus == null) {
				return false;
			}
			return !(this.menus.Length == 0);
		}

		[XmlAttribute, System.ComponentModel.DefaultValue("")]
		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		[XmlAttribute, System.ComponentModel.DefaultValue("")]
		public string Caption {
			get {
				return this.caption;
			}
			set {
				this.caption = value;
			}
		}

		[XmlAttribute, System.ComponentModel.DefaultValue(0)]
		public int MergeOrder {
			get {
				return this.mergeOrder;
			}
			set {
				this.mergeOrder = value;
			}
		}

		[XmlAttribute, System.ComponentModel.DefaultValue(false)]
		public bool DefaultItem {
			get {
				return this.defaultItem;
			}
			set {
				this.defaultItem = value;
			}
		}

		[XmlAttribute, System.ComponentModel.DefaultValue(false)]
		public bool RadioCheck {
			get {
				return this.radioCheck;
			}
			set {
				this.radioCheck = value;
			}
		}
	}
}
