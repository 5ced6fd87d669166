/*
 * An XML-serializable description of one tool band, which ToolBarGroup turns into command buttons.
 * It holds a name attribute, an ordered array of items written as Item elements, and an alignment
 * attribute. The expandable converter lets a property grid show its members inline, with Name
 * shown in parentheses.
 */
namespace MenuReaders.Lab.Forms {
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ToolBandInfo {
        public ToolBandInfo() : base() {
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.ParenthesizePropertyNameAttribute(true)]
        public string Name {
            get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Item")]
        public ToolBandItem[] Items {
            get {
                return this.items;
            }
            set {
                this.items = value;
            }
        }

        /// <summary>
        /// The DefaultValue is ToolBarSide.Normal, the value the field starts at. Serialization
        /// leaves out only values equal to the DefaultValue.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(ToolBarSide.Normal)]
        public ToolBarSide Alignment {
            get {
                return this.alignment;
            }
            set {
                this.alignment = value;
            }
        }

        /// <summary>
        /// Returns null when no name was set.
        /// </summary>
        public override string ToString() {
            return this.name;
        }
        private string name;
        /// <summary>
        /// Starts as an empty array, so a band read without Item elements has zero items rather
        /// than null; the setter still accepts null.
        /// </summary>
        private ToolBandItem[] items = new ToolBandItem[0];
        private ToolBarSide alignment = ToolBarSide.Normal;
    }

}
