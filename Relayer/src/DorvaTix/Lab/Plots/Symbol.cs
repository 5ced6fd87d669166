/*
 * Describes a point symbol by font name, font style and character, each stored as an XML
 * attribute.
 */
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace DorvaTix.Lab.Plots
{
	public class Symbol
	{

		private string fontName;
		private FontStyle fontStyle;
		private char charCode;

		/// <summary>
		/// A parameterless constructor lets XmlSerializer create instances; the style then starts
		/// as Regular.
		/// </summary>
		public Symbol() 
		{
		}

		public Symbol(string fontName, FontStyle fontStyle, char charCode) 
		{
			this.fontName = fontName;
			this.charCode = charCode;
			this.fontStyle = fontStyle;
		}

		[XmlAttribute]
		public string Font 
		{
			get {return fontName;}
			set {fontName = value;}
		}

		[XmlAttribute]
		[DefaultValue(FontStyle.Regular)]
		public FontStyle FontStyle 
		{
			get {return fontStyle;}
			set {fontStyle = value;}
		}
		
		[XmlAttribute]
		public char CharCode 
		{
			get {return charCode;}
			set {charCode = value;}
		}
	}
}
