/*
 * Connects a custom reader and writer to XmlSerializer for the tree-list document. The base class
 * hands the objects made by the factory methods back to Serialize and Deserialize, which cast them
 * and delegate the whole document to them. Input is accepted only when it starts with a
 * TreeListData element in the empty namespace.
 */
namespace Dialogs
{
	using System.Xml.Serialization;
	using System;

	/// <summary>
	/// Serializer for the tree list data.
	/// </summary>
	internal sealed class TreeListDataSerializer:XmlSerializer
	{
		protected override XmlSerializationReader CreateReader()
		{
			return new TreeListDataReader();
		}

		protected override XmlSerializationWriter CreateWriter()
		{
			return new TreeListDataWriter();
		}

		public override Boolean CanDeserialize(System.Xml.XmlReader xmlReader)
		{
			return xmlReader.IsStartElement("TreeListData", "");
		}

		protected override void Serialize(object objectToSerialize, XmlSerializationWriter writer)
		{
			((TreeListDataWriter)writer).WriteDocument(objectToSerialize);
		}

		protected override object Deserialize(XmlSerializationReader reader)
		{
			return ((TreeListDataReader)reader).ReadDocument();
		}
	}
}
