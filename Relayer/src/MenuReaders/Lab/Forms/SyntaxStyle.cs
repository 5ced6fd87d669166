/*
 * Describes one highlighting style: a colour, bold and italic flags, and a |-separated keyword
 * list, read from XML attributes with the colour as an HTML string. RegisterKeywords turns these
 * into an RTF prefix and reset suffix for a given colour table index. Except for span styles, it
 * also adds each keyword with its wrapped form to a shared symbol table. WrapToken and StartToken
 * need RegisterKeywords to have run first.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Drawing;

namespace MenuReaders.Lab.Forms
{
    public class SyntaxStyle
    {
        string text;
        Color color;
        bool bold, italic;
        string colorTag, resetTag;
        internal string[] keywordList;

        public SyntaxStyle()
        {
        }

        internal void RegisterKeywords(Hashtable symbolTable, Int32 colorTableIndex, Boolean span)
        {
            // Example: index 3, bold and not italic give "\cf3\b " and "\cf0\b0 "; a null argument
            // formats as nothing, so WrapToken("if") yields "\cf3\b if\cf0\b0 ".
            colorTag = String.Format(@"\cf{0}{1}{2} ", colorTableIndex, bold ? @"\b" : null, italic ? @"\i" : null);
            resetTag = String.Format(@"\cf0{0}{1} ", bold ? @"\b0" : null, italic ? @"\i0" : null);
            // Keywords must be set. The split pieces are trimmed only when added; a keyword
            // already in the table, from this style or another, makes Hashtable.Add throw.
            keywordList = this.Keywords.Split('|');
            if (!span)
                for (Int32 i = 0; i < keywordList.Length; i++)
                    symbolTable.Add(keywordList[i].Trim(), WrapToken(keywordList[i].Trim()));
        }

        internal String WrapToken(String s) { return colorTag + s + resetTag; }

        /// <summary>
        /// The start token of a span format: the first of its Symbols (set by RegisterKeywords).
        /// </summary>
        internal String StartToken() { return keywordList[0]; }


        [XmlIgnore]
        public Color Color
        {
            get
            {
                return color;
            }
        }
        /// <summary>
        /// FromHtml accepts colour names and #RRGGBB strings; Color has no setter, so this is the
        /// only way to set the colour.
        /// </summary>
        [XmlAttribute("Color")]
        public string ColorHtml
        {
            get
            {
                return System.Drawing.ColorTranslator.ToHtml(color);
            }
            set
            {
                color = System.Drawing.ColorTranslator.FromHtml(value);
            }
        }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool Bold
        {
            get { return bold; }
            set { bold = value; }
        }

        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool Italic
        {
            get { return italic; }
            set { italic = value; }
        }

        public String Keywords
        {
            get { return text; }
            set { text = value; }
        }
    }
}
