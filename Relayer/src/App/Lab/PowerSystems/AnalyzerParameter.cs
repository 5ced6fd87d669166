/*
 * Holds one parameter description with a caption, prefix, suffix, index and type code, as a plain
 * object whose five properties serialize as XML attributes. Caption starts null and Index starts
 * at 0, since neither has an initializer.
 */
using System;
using System.Xml.Serialization;

using MenuReaders.Lab.Forms;
using System.Windows.Forms;
using System.ComponentModel;

namespace App.Lab.PowerSystems
{
    public class AnalyzerParameter
    {
        public AnalyzerParameter()
        {
        }

        private string caption;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Prefix and Suffix start as empty strings, matching their DefaultValue of empty, so a
        /// serializer that honors DefaultValue can leave them out until they are changed.
        /// </summary>
        private string prefix = "";
        [System.ComponentModel.DefaultValueAttribute("")]
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        private string suffix = "";
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("")]
        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }

        private int index;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// TypeCode stores the element kind as a plain enumeration value, so it serializes as its
        /// name.
        /// </summary>
        private TypeCode dataType;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TypeCode DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }
    }


}
