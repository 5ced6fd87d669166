/*
 * An XmlSerializer subclass and a hand-written reader parse a HighlightFile XML document.
 * HighlightFileSerializer accepts a reader positioned on a HighlightFile element in the empty
 * namespace and hands deserialization to HighlightFileReader.ReadHighlightFile, which checks the
 * root element and reads it as the file element. Names are added to the reader's name table once
 * in InitIDs and kept in the id fields that every element and attribute test compares against.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;


namespace MenuReaders.Lab.Forms  {
    internal sealed class HighlightFileSerializer : XmlSerializer {
        /// <summary>
        /// CreateReader and Deserialize(XmlSerializationReader) are the hooks through which this
        /// serializer supplies its own reader; the cast in Deserialize relies on the reader having
        /// come from CreateReader.
        /// </summary>
        protected override XmlSerializationReader CreateReader() {
            return new HighlightFileReader();
        }

        public override bool CanDeserialize(System.Xml.XmlReader xmlReader) {
            // Accepts only a start element named HighlightFile with no namespace.
            return xmlReader.IsStartElement(@"HighlightFile", @"");
        }

        protected override Object Deserialize(XmlSerializationReader reader) {
            return (reader as HighlightFileReader).ReadHighlightFile();
        }
    }

    internal partial class HighlightFileReader : XmlSerializationReader {
        private string idNamespace;
        private string idSymbols;
        private string idSpanFormat;
        private string idExtensions;
        private string idDelimiters;
        private string idBold;
        private string idIgnoreCase;
        private string idHighlightFile;
        private string idKeywordFormat;
        private string idLanguages;
        private string idHighlightFormat;
        private string idColor;
        private string idName;
        private string idItalic;
        private string idHighlightConfiguration;

        /// <summary>
        /// Builds one SyntaxStyle from a HighlightFormat element: Color, Bold and Italic come from
        /// attributes, and the keyword text comes from an optional Symbols child. isNullable lets
        /// an xsi:nil element yield null, and checkType rejects an xsi:type other than
        /// HighlightFormat in the empty namespace.
        /// </summary>
        private SyntaxStyle ReadHighlightFormat(bool isNullable, bool checkType) {
            if ((isNullable && base.ReadNull())) {
                return null;
            }
            System.Xml.XmlQualifiedName xsiType;
            if (checkType) {
                xsiType = base.GetXsiType();
                if ((xsiType != null)) {
                    if (((xsiType.Name != idHighlightFormat)
                                || (xsiType.Namespace != idNamespace))) {
                        throw base.CreateUnknownTypeException(xsiType);
                    }
                }
            }
            SyntaxStyle o = new SyntaxStyle();
            while (base.Reader.MoveToNextAttribute()) {
                if (((base.Reader.LocalName == idColor)
                            && (base.Reader.NamespaceURI == idNamespace))) {
                    o.ColorHtml = base.Reader.Value;
                }
                else if (((base.Reader.LocalName == idBold)
                            && (base.Reader.NamespaceURI == idNamespace))) {
                    // XmlConvert.ToBoolean takes only true, false, 1 or 0, trimmed, and throws
                    // FormatException on anything else.
                    o.Bold = System.Xml.XmlConvert.ToBoolean(base.Reader.Value);
                }
                else if (((base.Reader.LocalName == idItalic)
                            && (base.Reader.NamespaceURI == idNamespace))) {
                    o.Italic = System.Xml.XmlConvert.ToBoolean(base.Reader.Value);
                }
                else if ((base.IsXmlnsAttribute(base.Reader.Name) == false)) {
                    base.UnknownNode(o);
                }
            }
            // Returns to the element after the attribute pass, so IsEmptyElement and
            // ReadStartElement apply to the element itself.
            base.Reader.MoveToElement();
            // A self-closing element has no children, so Skip moves past it and the style keeps
            // only its attributes.
            if (base.Reader.IsEmptyElement) {
                base.Reader.Skip();
                return o;
            }
            base.Reader.ReadStartElement();
            // Only slot 3 is used; it marks Symbols as read, so a second Symbols element goes to
            // UnknownNode.
            bool[] paramsRead = new bool[4];
            base.Reader.MoveToContent();
            // Children are read until the matching end element; MoveToContent after each one skips
            // whitespace and comments.
            while ((base.Reader.NodeType != System.Xml.XmlNodeType.EndElement)) {
                if ((base.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                    if (((paramsRead[3] == false)
                                && ((base.Reader.LocalName == idSymbols)
                                && (base.Reader.NamespaceURI == idNamespace)))) {
                        o.Keywords = base.Reader.ReadElementString();
                        paramsRead[3] = true;
                    }
                    else {
                        base.UnknownNode(o);
                    }
                }
                else {
                    base.UnknownNode(o);
                }
                base.Reader.MoveToContent();
            }
            base.ReadEndElement();
            return o;
        }

        protected override void InitCallbacks() {
        }

        /// <summary>
        /// Returns null after reporting the node as unknown when the reader is not on an element,
        /// and throws when the root element has another name.
        /// </summary>
        public Object ReadHighlightFile() {
            Object o = null;
            base.Reader.MoveToContent();
            if ((base.Reader.NodeType == System.Xml.XmlNodeType.Element)) {
                if (((base.Reader.LocalName == idHighlightFile)
                            && (base.Reader.NamespaceURI == idNamespace))) {
                    o = this.ReadHighlightFileElement(true, true);
                }
                else {
                    throw base.CreateUnknownNodeException();
                }
            }
            else {
                base.UnknownNode(null);
            }
            return o;
        }

        /// <summary>
        /// Runs before any reading; every id field is null until it does.
        /// </summary>
        protected override void InitIDs() {
            idNamespace = base.Reader.NameTable.Add("");
            idSymbols = base.Reader.NameTable.Add("Symbols");
            idSpanFormat = base.Reader.NameTable.Add("SpanFormat");
            idExtensions = base.Reader.NameTable.Add("Extensions");
            idDelimiters = base.Reader.NameTable.Add("Delimiters");
            idBold = base.Reader.NameTable.Add("Bold");
            idIgnoreCase = base.Reader.NameTable.Add("IgnoreCase");
            idHighlightFile = base.Reader.NameTable.Add("HighlightFile");
            idKeywordFormat = base.Reader.NameTable.Add("KeywordFormat");
            idLanguages = base.Reader.NameTable.Add("Languages");
            idHighlightFormat = base.Reader.NameTable.Add("HighlightFormat");
            idColor = base.Reader.NameTable.Add("Color");
            idName = base.Reader.NameTable.Add("Name");
            idItalic = base.Reader.NameTable.Add("Italic");
            idHighlightConfiguration = base.Reader.NameTable.Add("HighlightConfiguration");
        }
    }

}
