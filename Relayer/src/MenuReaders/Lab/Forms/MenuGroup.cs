/*
 * An XML-serializable group that pairs a Name attribute with repeated Menu elements; the menu
 * array starts empty rather than null.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace MenuReaders.Lab.Forms
{
	/// <summary>
	/// A named group of menu definitions.
	/// </summary>
	public class MenuGroup
	{
		private string name;
		private MenuItemConfig[] menus = new MenuItemConfig[0];

		public MenuGroup()
		{
		}

		[XmlAttribute]
		[ParenthesizePropertyName(true)]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlElement("Menu")]
		public MenuItemConfig[] Menus
		{
			get { return menus; }
			set { menus = value; }
		}
	}
}
