/*
 * Turns a TreeListData XML document into a TreeListContainer of TreeCategory objects, each holding
 * TreeItem objects. ReadDocument checks the root element and calls ReadTreeListData. That method
 * reads each Category child through ReadCategory, which reads each Item child through ReadItem.
 * Names are matched against the strings that InitIDs adds to the reader's name table, always in
 * the empty namespace. Unexpected attributes, elements and text go to UnknownNode, while an
 * xsi:type naming a different type throws.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections;
using Workbench.Lab;

namespace Dialogs
{
    /// <summary>
    /// Reads tree list data from XML.
    /// </summary>
    internal class TreeListDataReader : System.Xml.Serialization.XmlSerializationReader
    {

        /// <summary>
        /// Set in InitIDs; each field holds the element or attribute name it is called after, with
        /// emptyNamespaceId holding the empty namespace.
        /// </summary>
        private string emptyNamespaceId;
        private string treeCategoryId;
        private string valueId;
        private string categoryId;
        private string treeListDataId;
        private string treeItemId;
        private string nameId;
        private string itemId;

        private TreeListContainer ReadTreeListData(bool isNullable, bool checkType)
        {
            // A nullable call on an element marked xsi:nil yields null. ReadDocument passes true
            // here, while nested category and item reads pass false.
            if (isNullable && ReadNull())
                return null;

            System.Xml.XmlQualifiedName xsiType;
            if (checkType)
            {
                xsiType = GetXsiType();
                if (xsiType != null)
                {
                    // An xsi:type is accepted only when it names TreeListData in the empty
                    // namespace. When no xsi:type is present, no check is made.
                    if (xsiType.Name != treeListDataId || xsiType.Namespace != emptyNamespaceId)
                    {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }

            TreeListContainer c = new TreeListContainer();
            // The container's existing list is kept if it has one, so parsed categories are added
            // straight into c.Categories.
            if (c.Categories == null) c.Categories = new System.Collections.ArrayList();
            System.Collections.ArrayList categories = c.Categories;
            // The root defines no attributes, so every attribute other than an xmlns declaration
            // is reported to UnknownNode.
            while (Reader.MoveToNextAttribute())
            {
                if (!IsXmlnsAttribute(Reader.Name))
                {
                    UnknownNode(c);
                }
            }
            Reader.MoveToElement();
            // An empty element such as <TreeListData/> yields a container with no categories. Skip
            // moves the reader past it, just as ReadEndElement does for the long form.
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                return c;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // MoveToContent at the end of each pass skips whitespace and comments, so the loop
            // tests the next element or the closing tag. Only Category elements in the empty
            // namespace are read; other elements and text go to UnknownNode.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (Reader.LocalName == categoryId && Reader.NamespaceURI == emptyNamespaceId)
                    {
                        if (categories == null)
                        {
                            Reader.Skip();
                        }
                        else
                        {
                            categories.Add(ReadCategory(false, true));
                        }
                    }
                    else
                    {
                        UnknownNode(c);
                    }
                }
                else
                {
                    UnknownNode(c);
                }
                Reader.MoveToContent();
            }
            ReadEndElement();
            return c;
        }

        private TreeCategory ReadCategory(bool isNullable, bool checkType)
        {
            if (isNullable && ReadNull())
                return null;

            System.Xml.XmlQualifiedName xsiType;
            if (checkType)
            {
                xsiType = GetXsiType();
                if (xsiType != null)
                {
                    if (xsiType.Name != treeCategoryId || xsiType.Namespace != emptyNamespaceId)
                    {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }

            TreeCategory c = new TreeCategory();
            if (c.Items == null) c.Items = new System.Collections.ArrayList();
            System.Collections.ArrayList items = c.Items;
            // The Name attribute sets c.Name. A category without it keeps the null Name that
            // TreeCategory's field starts with.
            while (Reader.MoveToNextAttribute())
            {
                if (Reader.LocalName == nameId && Reader.NamespaceURI == emptyNamespaceId)
                {
                    c.Name = Reader.Value;
                }
                else if (!IsXmlnsAttribute(Reader.Name))
                {
                    UnknownNode(c);
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                return c;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // Only Item children in the empty namespace become TreeItems, appended in document
            // order.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (Reader.LocalName == itemId && Reader.NamespaceURI == emptyNamespaceId)
                    {
                        if (items == null)
                        {
                            Reader.Skip();
                        }
                        else
                        {
                            items.Add(ReadItem(false, true));
                        }
                    }
                    else
                    {
                        UnknownNode(c);
                    }
                }
                else
                {
                    UnknownNode(c);
                }
                Reader.MoveToContent();
            }
            ReadEndElement();
            return c;
        }

        private TreeItem ReadItem(bool isNullable, bool checkType)
        {
            if (isNullable && ReadNull())
                return null;

            System.Xml.XmlQualifiedName xsiType;
            if (checkType)
            {
                xsiType = GetXsiType();
                if (xsiType != null)
                {
                    if (xsiType.Name != treeItemId || xsiType.Namespace != emptyNamespaceId)
                    {
                        throw CreateUnknownTypeException(xsiType);
                    }
                }
            }

            // An item's name comes from its Value attribute, the attribute that TreeListDataWriter
            // writes.
            TreeItem c = new TreeItem();
            while (Reader.MoveToNextAttribute())
            {
                if (Reader.LocalName == valueId && Reader.NamespaceURI == emptyNamespaceId)
                {
                    c.Name = Reader.Value;
                }
                else if (!IsXmlnsAttribute(Reader.Name))
                {
                    UnknownNode(c);
                }
            }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                return c;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // Items have no child content. Any element or text inside an Item goes to UnknownNode,
            // and the element is still read through to its end tag.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    UnknownNode(c);
                }
                else
                {
                    UnknownNode(c);
                }
                Reader.MoveToContent();
            }
            ReadEndElement();
            return c;
        }

        protected override void InitCallbacks()
        {
        }

        public object ReadDocument()
        {
            // If the first content node is not an element, UnknownNode is called and null is
            // returned. A root element other than TreeListData throws.
            object o = null;
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                if (Reader.LocalName == treeListDataId && Reader.NamespaceURI == emptyNamespaceId)
                {
                    o = ReadTreeListData(true, true);
                }
                else
                {
                    throw CreateUnknownNodeException();
                }
            }
            else
            {
                UnknownNode(null);
            }
            return o;
        }

        protected override void InitIDs()
        {
            // The strings returned by NameTable.Add are the ones the Read methods compare reader
            // names against.
            emptyNamespaceId = Reader.NameTable.Add("");
            treeCategoryId = Reader.NameTable.Add("TreeCategory");
            valueId = Reader.NameTable.Add("Value");
            categoryId = Reader.NameTable.Add("Category");
            treeListDataId = Reader.NameTable.Add("TreeListData");
            treeItemId = Reader.NameTable.Add("TreeItem");
            nameId = Reader.NameTable.Add("Name");
            itemId = Reader.NameTable.Add("Item");
        }
    }
}
