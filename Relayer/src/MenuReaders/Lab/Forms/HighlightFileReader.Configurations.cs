/*
 * Reads a highlight definition XML document into a HighlightSet of HighlightConfiguration objects,
 * using serialization reader helpers from its base (ReadNull, GetXsiType, UnknownNode,
 * ReadEndElement). Each method first consumes its element's attributes, then reads child elements
 * until the matching end element, handing anything it does not recognise to UnknownNode.
 * ReadHighlightFileElement loops over HighlightConfiguration children and calls
 * ReadHighlightConfiguration for each, which in turn calls ReadHighlightFormat for KeywordFormat
 * and SpanFormat children. The id fields compared against reader names hold the expected element,
 * attribute and namespace names; items collected in ArrayLists become typed arrays at the end.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace MenuReaders.Lab.Forms  {
    /// <summary>
    /// The root and configuration part of the highlight file reader. A file looks like:
    /// HighlightFile / HighlightConfiguration (attributes Name, Extensions, Languages, IgnoreCase;
    /// children Delimiters = the keyword regular expression, KeywordFormat*, SpanFormat*).
    /// </summary>
    internal partial class HighlightFileReader {
        /// <summary>
        /// Reads the HighlightFile element into a HighlightSet, one configuration per
        /// HighlightConfiguration child, in file order.
        /// </summary>
        private HighlightSet ReadHighlightFileElement(bool isNullable, bool checkType) {
            // When isNullable is set, an xsi:nil element yields null instead of a set.
            if ((isNullable && base.ReadNull())) {
                return null;
            }
            if (checkType) {
                XmlQualifiedName xsiType = base.GetXsiType();
                // A declared xsi:type must name exactly HighlightFile in the expected namespace;
                // an element without xsi:type is accepted.
                if ((xsiType != null) && ((xsiType.Name != idHighlightFile) || (xsiType.Namespace != idNamespace))) {
                    throw base.CreateUnknownTypeException(xsiType);
                }
            }
            HighlightSet o = new HighlightSet();
            ArrayList configurations = new ArrayList();
            // The root has no attributes of its own, so every attribute except xmlns declarations
            // goes to UnknownNode.
            while (base.Reader.MoveToNextAttribute()) {
                if ((base.IsXmlnsAttribute(base.Reader.Name) == false)) {
                    base.UnknownNode(o);
                }
            }
            // The reader returns from the attributes to the element before IsEmptyElement is
            // tested; an empty root element returns before Configurations is assigned.
            base.Reader.MoveToElement();
            if (base.Reader.IsEmptyElement) {
                base.Reader.Skip();
                return o;
            }
            base.Reader.ReadStartElement();
            base.Reader.MoveToContent();
            // MoveToContent after each child skips whitespace and comments, so the test sees
            // either the next element or the parent's end element.
            while ((base.Reader.NodeType != XmlNodeType.EndElement)) {
                if ((base.Reader.NodeType == XmlNodeType.Element)
                            && (base.Reader.LocalName == idHighlightConfiguration)
                            && (base.Reader.NamespaceURI == idNamespace)) {
                    // The loop does not advance the reader itself; ReadHighlightConfiguration or
                    // UnknownNode must leave it past the current child.
                    configurations.Add(ReadHighlightConfiguration());
                }
                else {
                    base.UnknownNode(o);
                }
                base.Reader.MoveToContent();
            }
            base.ReadEndElement();
            // With no configuration children this is an empty array, not null.
            o.Configurations = (HighlightConfiguration[])configurations.ToArray(typeof(HighlightConfiguration));
            return o;
        }

        /// <summary>
        /// Reads one HighlightConfiguration: IgnoreCase gives CaseInsensitive and the Delimiters
        /// element gives the Keywords expression.
        /// </summary>
        private HighlightConfiguration ReadHighlightConfiguration() {
            HighlightConfiguration o = new HighlightConfiguration();
            ArrayList keywordFormats = new ArrayList();
            ArrayList spanFormats = new ArrayList();
            while (base.Reader.MoveToNextAttribute()) {
                // Only attributes in idNamespace are matched by name; others are unknown unless
                // they are xmlns declarations.
                if (base.Reader.NamespaceURI != idNamespace) {
                    if ((base.IsXmlnsAttribute(base.Reader.Name) == false)) {
                        base.UnknownNode(o);
                    }
                }
                else if (base.Reader.LocalName == idName) {
                    o.Name = base.Reader.Value;
                }
                else if (base.Reader.LocalName == idExtensions) {
                    o.Extensions = base.Reader.Value;
                }
                else if (base.Reader.LocalName == idLanguages) {
                    o.Languages = base.Reader.Value;
                }
                else if (base.Reader.LocalName == idIgnoreCase) {
                    // XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws FormatException
                    // for anything else, such as "yes".
                    o.CaseInsensitive = XmlConvert.ToBoolean(base.Reader.Value);
                }
                else {
                    base.UnknownNode(o);
                }
            }
            base.Reader.MoveToElement();
            // An empty configuration element keeps its defaults and leaves both format arrays
            // unassigned.
            if (base.Reader.IsEmptyElement) {
                base.Reader.Skip();
                return o;
            }
            base.Reader.ReadStartElement();
            base.Reader.MoveToContent();
            while ((base.Reader.NodeType != XmlNodeType.EndElement)) {
                if ((base.Reader.NodeType == XmlNodeType.Element) && (base.Reader.NamespaceURI == idNamespace)) {
                    if (base.Reader.LocalName == idKeywordFormat) {
                        // Formats keep their file order within each kind, even when keyword and
                        // span formats are interleaved.
                        keywordFormats.Add(ReadHighlightFormat(false, true));
                    }
                    else if (base.Reader.LocalName == idSpanFormat) {
                        spanFormats.Add(ReadHighlightFormat(false, true));
                    }
                    else if (base.Reader.LocalName == idDelimiters) {
                        // ReadElementString reads the text and moves past the end tag; if
                        // Delimiters occurs twice, the last one wins.
                        o.Keywords = base.Reader.ReadElementString();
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
            // ArrayList.ToArray with a type throws InvalidCastException if any collected format is
            // not a SyntaxStyle.
            o.KeywordFormats = (SyntaxStyle[])keywordFormats.ToArray(typeof(SyntaxStyle));
            o.SpanFormats = (SyntaxStyle[])spanFormats.ToArray(typeof(SyntaxStyle));
            return o;
        }
    }
}
