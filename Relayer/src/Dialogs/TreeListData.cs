namespace Dialogs
{
	using System.Xml.Serialization;

	/// <summary>
	/// The serialized list of tree categories.
	/// </summary>
	internal class TreeListContainer
	{
		/// <summary>
		/// Each &lt;Category&gt; element is read into Categories as a TreeCategory.
		/// </summary>
		[XmlElementAttribute("Category",
			typeof(Dialogs.TreeCategory))]
		internal System.Collections.ArrayList Categories =
			new System.Collections.ArrayList();

		internal TreeListContainer()
		{
		}
	}

	/// <summary>
	/// A named item of the tree list.
	/// </summary>
	internal class TreeItem
	{
		/// <summary>
		/// Read from and written to an XML attribute, not a child element.
		/// </summary>
		[XmlAttributeAttribute]
		internal string Name;

		internal TreeItem()
		{
		}
	}
}
