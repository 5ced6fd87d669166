/*
 * Turns a UserSettings XML document into a UserSettings object by walking an XmlReader by hand.
 * ReadRoot checks the root element and hands it to Read43_UserSettings. That method reads each
 * known child element, using Read50_Size and Read51_Point for nested structures and the Read52 to
 * Read54 string switches for enum text. Every name comparison uses the strings stored by InitIDs,
 * so InitIDs must run on the current Reader before ReadRoot. Unknown attributes, unknown elements
 * and repeated scalar elements go to UnknownNode and do not stop the read, while unknown enum text
 * or a wrong root element throws.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing;

namespace Workbench.Lab
{
	/// <summary>
	/// Reads the UserSettings XML document into a UserSettings, comparing names against strings
	/// atomized in InitIDs.
	/// </summary>
	internal class UserSettingsReader : XmlSerializationReader
	{
		/// <summary>
		/// Each field holds a name atomized in Reader.NameTable by InitIDs; before that they are
		/// all null and no element name matches any of them.
		/// </summary>
		private string id4_Item;
		private string id5_Size;
		private string id6_MdiChildState;
		private string id8_ToolBarVisible;
		private string id9_WindowState;
		private string id10_Width;
		private string id11_StatusBarVisible;
		private string id13_WindowSize;
		private string id14_Height;
		private string id15_X;
		private string id17_Y;
		private string id18_WindowLocation;
		private string id19_UserSettings;
		private string id20_Point;
		private string id21_DocumentLayout;
		private string id22_NewFileIconArrange;
		private string id23_RecentFile;
		private string id24_RecentFiles;

		/// <summary>
		/// Builds a UserSettings from the current element and leaves the reader just past its end
		/// tag. With isNullable, an element marked nil yields null; with checkType, an xsi:type
		/// naming anything other than UserSettings throws.
		/// </summary>
		private UserSettings Read43_UserSettings(bool isNullable, bool checkType)
		{
			if (isNullable && ReadNull()) return null;
			System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			if (xsiType != null)
			{
				// The object casts make these reference comparisons, which work because the names
				// are atomized in the same name table.
				if ((object)xsiType.Name != (object)id19_UserSettings || (object)xsiType.Namespace != (object)id4_Item)
					throw CreateUnknownTypeException(xsiType);
			}
			UserSettings o = new UserSettings();
			// One flag per scalar child, so each is read at most once; a second WindowState, for
			// example, matches no branch and goes to UnknownNode. RecentFiles has no flag, so
			// several RecentFiles elements all append to the same collection.
			bool[] paramsRead = new bool[9];
			while (Reader.MoveToNextAttribute()) if (!IsXmlnsAttribute(Reader.Name)) UnknownNode(o);
			// Scanning attributes leaves the reader on an attribute, so it must return to the
			// element before IsEmptyElement and ReadStartElement are used.
			Reader.MoveToElement();
			// An empty UserSettings element has no children and no end tag, so it is skipped and
			// the object is returned as its constructor left it.
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return o;
			}
			Reader.ReadStartElement();
			Reader.MoveToContent();
			// Each branch inside the loop consumes or skips the current node, which is what lets
			// the loop reach the closing tag.
			while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				if (Reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (Reader.LocalName == id24_RecentFiles && Reader.NamespaceURI == id4_Item)
					{
						if (!ReadNull())
						{
							// Items are added to the existing o.RecentFiles collection, not to a
							// replacement.
							System.Collections.Specialized.StringCollection a_7 = o.RecentFiles;
							if ((Reader.IsEmptyElement))
							{
								Reader.Skip();
							}
							else
							{
								Reader.ReadStartElement();
								Reader.MoveToContent();
								while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
								{
									if (Reader.NodeType == System.Xml.XmlNodeType.Element)
									{
										if (Reader.LocalName == id23_RecentFile && Reader.NamespaceURI == id4_Item)
										{
											// Each RecentFile element adds one entry in document
											// order; a nil element adds null.
											a_7.Add(ReadNullableString());
										}
										else
										{
											UnknownNode(null);
										}
									}
									else
									{
										UnknownNode(null);
									}
									// Skips whitespace and comments so the loop test sees the next
									// element or the closing RecentFiles tag.
									Reader.MoveToContent();
								}
								ReadEndElement();
							}
						}
					}
					else if (!paramsRead[1] && Reader.LocalName == id8_ToolBarVisible && Reader.NamespaceURI == id4_Item)
					{
						o.StatusBarVisible = System.Xml.XmlConvert.ToBoolean(Reader.ReadElementString());
						paramsRead[1] = true;
					}
					else if (!paramsRead[2] && Reader.LocalName == id11_StatusBarVisible && Reader.NamespaceURI == id4_Item)
					{
						o.ShowToolBar = System.Xml.XmlConvert.ToBoolean(Reader.ReadElementString());
						paramsRead[2] = true;
					}
					else if (!paramsRead[3] && Reader.LocalName == id13_WindowSize && Reader.NamespaceURI == id4_Item)
					{
						o.WindowSize = Read50_Size(true);
						paramsRead[3] = true;
					}
					else if (!paramsRead[4] && Reader.LocalName == id18_WindowLocation && Reader.NamespaceURI == id4_Item)
					{
						o.WindowLocation = Read51_Point(true);
						paramsRead[4] = true;
					}
					else if (!paramsRead[5] && Reader.LocalName == id9_WindowState && Reader.NamespaceURI == id4_Item)
					{
						// The text must match exactly, so WindowState text of maximized throws
						// instead of reading as Maximized.
						o.WindowState = Read52_FormWindowState(Reader.ReadElementString());
						paramsRead[5] = true;
					}
					else if (!paramsRead[6] && Reader.LocalName == id22_NewFileIconArrange && Reader.NamespaceURI == id4_Item)
					{
						o.FileViewMode = Read53_View(Reader.ReadElementString());
						paramsRead[6] = true;
					}
					else if (!paramsRead[7] && Reader.LocalName == id21_DocumentLayout && Reader.NamespaceURI == id4_Item)
					{
						o.DocumentLayout = Read54_DocumentLayout(Reader.ReadElementString());
						paramsRead[7] = true;
					}
					else if (!paramsRead[8] && Reader.LocalName == id6_MdiChildState && Reader.NamespaceURI == id4_Item)
					{
						o.MdiChildState = Read52_FormWindowState(Reader.ReadElementString());
						paramsRead[8] = true;
					}
					else
					{
						UnknownNode(o);
					}
				}
				else
				{
					UnknownNode(o);
				}
				Reader.MoveToContent();
			}
			// Consumes the closing UserSettings tag so the caller resumes after it.
			ReadEndElement();
			return o;
		}

		/// <summary>
		/// Reads a Size from Width and Height children. The struct starts zeroed, so a missing
		/// child stays 0: a WindowSize holding only a Width of 800 yields 800 by 0.
		/// </summary>
		private Size Read50_Size(bool checkType)
		{
			System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			if (xsiType != null)
			{
				if ((object)xsiType.Name != (object)id5_Size || (object)xsiType.Namespace != (object)id4_Item)
					throw CreateUnknownTypeException(xsiType);
			}
			System.Drawing.Size  o;
			// Constructor failures are rethrown as the serializer's own exceptions naming the
			// type.
			try
			{
				o = (System.Drawing.Size )Activator.CreateInstance(typeof(System.Drawing.Size));
			}
			catch (MissingMethodException)
			{
				throw CreateInaccessibleConstructorException(@"Size");
			}
			catch (System.Security.SecurityException)
			{
				throw CreateCtorHasSecurityException(@"Size");
			}
			bool[] paramsRead = new bool[2];
			while (Reader.MoveToNextAttribute()) if (!IsXmlnsAttribute(Reader.Name)) UnknownNode(o);
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return o;
			}
			Reader.ReadStartElement();
			Reader.MoveToContent();
			while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				if (Reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (!paramsRead[0] && Reader.LocalName == id10_Width && Reader.NamespaceURI == id4_Item)
					{
						// XmlConvert parses independently of culture; text that is not an Int32,
						// such as 12.5, throws.
						o.Width = System.Xml.XmlConvert.ToInt32(Reader.ReadElementString());
						paramsRead[0] = true;
					}
					else if (!paramsRead[1] && Reader.LocalName == id14_Height && Reader.NamespaceURI == id4_Item)
					{
						o.Height = System.Xml.XmlConvert.ToInt32(Reader.ReadElementString());
						paramsRead[1] = true;
					}
					else
					{
						UnknownNode(o);
					}
				}
				else
				{
					UnknownNode(o);
				}
				Reader.MoveToContent();
			}
			ReadEndElement();
			return o;
		}

		private Point Read51_Point(bool checkType)
		{
			System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
			if (xsiType != null)
			{
				if ((object)xsiType.Name != (object)id20_Point || (object)xsiType.Namespace != (object)id4_Item)
					throw CreateUnknownTypeException(xsiType);
			}
			System.Drawing.Point  o;
			try
			{
				o = (System.Drawing.Point )Activator.CreateInstance(typeof(System.Drawing.Point));
			}
			catch (MissingMethodException)
			{
				throw CreateInaccessibleConstructorException(@"Point");
			}
			catch (System.Security.SecurityException)
			{
				throw CreateCtorHasSecurityException(@"Point");
			}
			bool[] paramsRead = new bool[2];
			while (Reader.MoveToNextAttribute()) if (!IsXmlnsAttribute(Reader.Name)) UnknownNode(o);
			Reader.MoveToElement();
			if (Reader.IsEmptyElement)
			{
				Reader.Skip();
				return o;
			}
			Reader.ReadStartElement();
			Reader.MoveToContent();
			while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				if (Reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (!paramsRead[0] && Reader.LocalName == id15_X && Reader.NamespaceURI == id4_Item)
					{
						o.X = System.Xml.XmlConvert.ToInt32(Reader.ReadElementString());
						paramsRead[0] = true;
					}
					else if (!paramsRead[1] && Reader.LocalName == id17_Y && Reader.NamespaceURI == id4_Item)
					{
						o.Y = System.Xml.XmlConvert.ToInt32(Reader.ReadElementString());
						paramsRead[1] = true;
					}
					else
					{
						UnknownNode(o);
					}
				}
				else
				{
					UnknownNode(o);
				}
				Reader.MoveToContent();
			}
			ReadEndElement();
			return o;
		}

		/// <summary>
		/// Maps element text for both WindowState and MdiChildState; any text other than the three
		/// names throws.
		/// </summary>
		private FormWindowState Read52_FormWindowState(string s)
		{
			switch (s)
			{
				case @"Normal": return FormWindowState.Normal;
				case @"Minimized": return FormWindowState.Minimized;
				case @"Maximized": return FormWindowState.Maximized;
				default: throw CreateUnknownConstantException(s, typeof(System.Windows.Forms.FormWindowState));
			}
		}

		/// <summary>
		/// Accepts only the four View names listed; anything else throws.
		/// </summary>
		private System.Windows.Forms.View Read53_View(string s)
		{
			switch (s)
			{
				case @"LargeIcon": return View.LargeIcon;
				case @"Details": return View.Details;
				case @"SmallIcon": return View.SmallIcon;
				case @"List": return View.List;
				default: throw CreateUnknownConstantException(s, typeof(System.Windows.Forms.View));
			}
		}

		private DocumentLayout Read54_DocumentLayout(string s)
		{
			switch (s)
			{
				case @"Tabbed": return DocumentLayout.Tabbed;
				case @"Windowed": return DocumentLayout.Windowed;
				default: throw CreateUnknownConstantException(s, typeof(DocumentLayout));
			}
		}

		protected override void InitCallbacks()
		{
		}

		/// <summary>
		/// Returns a UserSettings, or null when the root is marked nil or the first content node is
		/// not an element.
		/// </summary>
		public object ReadRoot()
		{
			object o = null;
			Reader.MoveToContent();
			if (Reader.NodeType == System.Xml.XmlNodeType.Element)
			{
				if (Reader.LocalName == id19_UserSettings && Reader.NamespaceURI == id4_Item)
				{
					o = Read43_UserSettings(true, true);
				}
				else
				{
					// A root element with any other name or namespace throws instead of returning
					// null.
					throw CreateUnknownNodeException();
				}
			}
			else
			{
				UnknownNode(null);
			}
			return o;
		}

		/// <summary>
		/// Atomizes each expected name once so later comparisons use these exact string instances;
		/// the order of the Add calls does not matter.
		/// </summary>
		protected override void InitIDs()
		{
			id10_Width = Reader.NameTable.Add(@"Width");
			id21_DocumentLayout = Reader.NameTable.Add(@"DocumentLayout");
			id11_StatusBarVisible = Reader.NameTable.Add(@"StatusBarVisible");
			id4_Item = Reader.NameTable.Add(@"");
			id14_Height = Reader.NameTable.Add(@"Height");
			id13_WindowSize = Reader.NameTable.Add(@"WindowSize");
			id22_NewFileIconArrange = Reader.NameTable.Add(@"NewFileIconArrange");
			id18_WindowLocation = Reader.NameTable.Add(@"WindowLocation");
			id5_Size = Reader.NameTable.Add(@"Size");
			id6_MdiChildState = Reader.NameTable.Add(@"MdiChildState");
			id9_WindowState = Reader.NameTable.Add(@"WindowState");
			id19_UserSettings = Reader.NameTable.Add(@"UserSettings");
			id20_Point = Reader.NameTable.Add(@"Point");
			id23_RecentFile = Reader.NameTable.Add(@"RecentFile");
			id24_RecentFiles = Reader.NameTable.Add(@"RecentFiles");
			id8_ToolBarVisible = Reader.NameTable.Add(@"ToolBarVisible");
			id15_X = Reader.NameTable.Add(@"X");
			id17_Y = Reader.NameTable.Add(@"Y");
		}
	}
}
