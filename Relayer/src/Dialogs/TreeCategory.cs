/*
 * XML-serialized category holding a Name attribute and a list of TreeItem objects stored as Item
 * elements.
 */
using System.Collections;
using System.Xml.Serialization;

namespace Dialogs
{
    internal class TreeCategory
    {
        [XmlAttribute]
        public string Name;

        [XmlElement("Item", typeof(global::Dialogs.TreeItem))]
        internal ArrayList Items = new ArrayList();

        internal TreeCategory()
        {
        }
    }
}
