/*
 * Turns an XML document whose root is a CommandSet element into a tree of CommandSet, ActionItem,
 * MenuGroup, MenuItemConfig, ToolBandInfo and ToolBandItem objects, building on the
 * XmlSerializationReader base class. InitIDs must first put every element and attribute name into
 * the reader's name table, because every name match below compares strings by reference against
 * those fields. ReadRoot checks the root element and hands off to ReadCommandSet, which sends each
 * child element to the reader for its kind. Menu items nest through recursive ReadMenuItem calls.
 * Attribute text becomes typed values through XmlConvert and through the enum readers
 * ReadShortcut, ReadItemKind and ReadToolBarSide, and ReadShortcut keeps its lookup table in
 * ShortcutCache.Items across calls.
 */
namespace MenuReaders.Lab.Forms
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;


    /// <summary>
    /// Each Read method follows one pattern: check xsi:type, create the object, read its
    /// attributes, and then either return at once for an empty element or loop over child elements
    /// up to the end tag. ReadEndElement comes last, so on return the reader sits just after the
    /// element that was read.
    /// </summary>
    internal class MenuXmlReader
        : System.Xml.Serialization.XmlSerializationReader
    {
        /// <summary>
        /// Adds each name to the reader's NameTable and keeps the returned string, which is the
        /// same instance the reader later gives back through LocalName and NamespaceURI for that
        /// name. That is what lets the matches below use (object) reference comparison instead of
        /// string comparison, and a name not added here would never match.
        /// </summary>
        protected override void InitIDs()
        {
            this.nameId = base.Reader.NameTable.Add("Name");
            this.typeId = base.Reader.NameTable.Add("Type");
            this.checkedId = base.Reader.NameTable.Add("Checked");
            this.menuSetId = base.Reader.NameTable.Add("MenuSet");
            this.enabledId = base.Reader.NameTable.Add("Enabled");
            this.defaultId = base.Reader.NameTable.Add("Default");
            this.showTextId = base.Reader.NameTable.Add("ShowText");
            this.idId = base.Reader.NameTable.Add("Id");
            this.itemId = base.Reader.NameTable.Add("Item");
            this.alignmentId = base.Reader.NameTable.Add("Alignment");
            this.radioCheckId = base.Reader.NameTable.Add("RadioCheck");
            // Elements and attributes are matched only in the empty namespace, so a name bound to
            // any namespace URI falls through to UnknownNode.
            this.emptyNamespaceId = base.Reader.NameTable.Add("");
            this.keysId = base.Reader.NameTable.Add("Keys");
            this.textId = base.Reader.NameTable.Add("Text");
            this.toolSetId = base.Reader.NameTable.Add("ToolSet");
            this.toolBandItemInfoId = base.Reader.NameTable.Add("ToolBandItemInfo");
            this.commandId = base.Reader.NameTable.Add("Command");
            this.commandSetId = base.Reader.NameTable.Add("CommandSet");
            this.imageIndexId = base.Reader.NameTable.Add("ImageIndex");
            this.mainMenuId = base.Reader.NameTable.Add("MainMenu");
            this.mergeOrderId = base.Reader.NameTable.Add("MergeOrder");
            this.visibleId = base.Reader.NameTable.Add("Visible");
            this.toolBandId = base.Reader.NameTable.Add("ToolBand");
            this.menuInfoId = base.Reader.NameTable.Add("MenuInfo");
            this.descriptionId = base.Reader.NameTable.Add("Description");
            this.contextMenuId = base.Reader.NameTable.Add("ContextMenu");
            this.menuId = base.Reader.NameTable.Add("Menu");
        }

        /// <summary>
        /// No callbacks are registered, so all reading goes through the methods below.
        /// </summary>
        protected override void InitCallbacks()
        {
        }

        /// <summary>
        /// Returns the CommandSet built from the root element. It returns null when the root
        /// carries xsi:nil="true", or when the reader is not on an element after MoveToContent.
        /// </summary>
        public object ReadRoot()
        {
            object result = null;
            // MoveToContent skips the XML declaration, comments, processing instructions and
            // whitespace, so the document may begin with any of these.
            Reader.MoveToContent();
            if (Reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // Any root other than CommandSet in the empty namespace throws; for example,
                // <commandset> differs in case and fails here.
                if ((object)Reader.LocalName == (object)this.commandSetId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    result = ReadCommandSet(true, true);
                else
                    throw CreateUnknownNodeException();
            }
            else
                UnknownNode(null);
            return (object)result;
        }

        /// <summary>
        /// Builds a CommandSet from a CommandSet element. Command, MainMenu, ContextMenu and
        /// ToolBand children may appear in any order and be interleaved. Each kind is collected
        /// separately and assigned only after the whole element is read.
        /// </summary>
        private MenuReaders.Lab.Forms.CommandSet ReadCommandSet(bool isNullable, bool checkType)
        {
            // GetXsiType returns null when there is no xsi:type attribute, and that is accepted.
            // An xsi:type naming any type other than CommandSet throws.
            global::System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            // Only the call from ReadRoot passes isNullable as true, so xsi:nil is honoured only
            // on the CommandSet element, and every child reader returns an object.
            if (isNullable) isNull = ReadNull();
            if (checkType)
            {
                if (xsiType == null || ((object)xsiType.Name == (object)this.commandSetId && (object)xsiType.Namespace == (object)this.emptyNamespaceId))
                { }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            global::MenuReaders.Lab.Forms.CommandSet result = new global::MenuReaders.Lab.Forms.CommandSet();
            // Each list stays null until the first child of its kind appears, and the matching
            // count runs alongside it for ShrinkArray.
            System.Collections.ArrayList commands = null;
            int commandCount = 0;
            System.Collections.ArrayList mainMenus = null;
            int mainMenuCount = 0;
            System.Collections.ArrayList contextMenus = null;
            int contextMenuCount = 0;
            System.Collections.ArrayList toolBands = null;
            int toolBandCount = 0;
            // CommandSet takes no attributes of its own: namespace declarations are passed over,
            // and any other attribute goes to UnknownNode.
            while (Reader.MoveToNextAttribute()) if (!IsXmlnsAttribute(Reader.Name))
                {
                    UnknownNode(result);
                }
            // MoveToElement brings the reader back from the last attribute to the element itself,
            // which IsEmptyElement and ReadStartElement need.
            Reader.MoveToElement();
            // For <CommandSet/> no child can have been read, so every list is still null and each
            // of the four properties is set to null rather than to an empty array.
            if (Reader.IsEmptyElement)
            {
                // Skip moves past the self-closing element, leaving the reader on the following
                // node for the caller.
                Reader.Skip();
                object[] commandArray;
                commandArray = (System.Collections.ArrayList)commands != null ? (object[])((System.Collections.ArrayList)commands).ToArray(typeof(global::MenuReaders.Lab.Forms.ActionItem)) : null;
                // With isNullable true, ShrinkArray passes a null array through as null. A
                // non-null array from ToArray already has exactly the counted length.
                result.SetCommands((global::MenuReaders.Lab.Forms.ActionItem[])(object)ShrinkArray((System.Array)(object)commandArray, commandCount, typeof(global::MenuReaders.Lab.Forms.ActionItem), true));
                object[] mainMenuArray, contextMenuArray, toolBandArray;
                mainMenuArray = (System.Collections.ArrayList)mainMenus != null ? (object[])((System.Collections.ArrayList)mainMenus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuGroup)) : null;
                result.MainMenuDefs = (global::MenuReaders.Lab.Forms.MenuGroup[])(object)ShrinkArray((System.Array)(object)mainMenuArray, mainMenuCount, typeof(global::MenuReaders.Lab.Forms.MenuGroup), true);
                contextMenuArray = (System.Collections.ArrayList)contextMenus != null ? (object[])((System.Collections.ArrayList)contextMenus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuGroup)) : null;
                result.ContextMenuDefs = (global::MenuReaders.Lab.Forms.MenuGroup[])(object)ShrinkArray((System.Array)(object)contextMenuArray, contextMenuCount, typeof(global::MenuReaders.Lab.Forms.MenuGroup), true);
                toolBandArray = (System.Collections.ArrayList)toolBands != null ? (object[])((System.Collections.ArrayList)toolBands).ToArray(typeof(global::MenuReaders.Lab.Forms.ToolBandInfo)) : null;
                result.SetToolBands((global::MenuReaders.Lab.Forms.ToolBandInfo[])(object)ShrinkArray((System.Array)(object)toolBandArray, toolBandCount, typeof(global::MenuReaders.Lab.Forms.ToolBandInfo), true));
                return result;
            }
            // ReadStartElement moves inside the element, and MoveToContent then skips whitespace
            // and comments, so the loop sees only elements, text and the end tag.
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // The loop stops on CommandSet's own end tag because each child reader consumes its
            // whole element, nested end tags included.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // A Command element becomes an ActionItem. Each kind keeps document order
                    // within its own list, but order across kinds is lost: Command, MainMenu,
                    // Command gives two commands and one main menu.
                    if ((object)Reader.LocalName == (object)this.commandId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)commands == null) commands = new System.Collections.ArrayList();
                        // ReadActionItem consumes the entire Command element, so the MoveToContent
                        // at the bottom of the loop starts from the node after it.
                        global::MenuReaders.Lab.Forms.ActionItem item = (global::MenuReaders.Lab.Forms.ActionItem)ReadActionItem(false, true);
                        commands.Add(item);
                        commandCount++;
                    }
                    else if ((object)Reader.LocalName == (object)this.mainMenuId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)mainMenus == null) mainMenus = new System.Collections.ArrayList();
                        // MainMenu and ContextMenu children are read by the same ReadMenuGroup and
                        // differ only in which list they join.
                        global::MenuReaders.Lab.Forms.MenuGroup item = (global::MenuReaders.Lab.Forms.MenuGroup)ReadMenuGroup(false, true);
                        mainMenus.Add(item);
                        mainMenuCount++;
                    }
                    else if ((object)Reader.LocalName == (object)this.contextMenuId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)contextMenus == null) contextMenus = new System.Collections.ArrayList();
                        global::MenuReaders.Lab.Forms.MenuGroup item = (global::MenuReaders.Lab.Forms.MenuGroup)ReadMenuGroup(false, true);
                        contextMenus.Add(item);
                        contextMenuCount++;
                    }
                    else if ((object)Reader.LocalName == (object)this.toolBandId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)toolBands == null) toolBands = new System.Collections.ArrayList();
                        global::MenuReaders.Lab.Forms.ToolBandInfo item = (global::MenuReaders.Lab.Forms.ToolBandInfo)ReadToolBand(false, true);
                        toolBands.Add(item);
                        toolBandCount++;
                    }
                    else
                    {
                        // An unrecognised element, such as one in some namespace, is handed to
                        // UnknownNode, and the loop goes on.
                        UnknownNode(result);
                    }
                }
                else
                {
                    // Text or CDATA lying directly inside CommandSet is also handed to
                    // UnknownNode.
                    UnknownNode(result);
                }
                // Skips whitespace between children, so the loop condition sees the next element
                // or the end tag.
                Reader.MoveToContent();
            }
            object[] commandItems, mainMenuItems, contextMenuItems, toolBandItems;
            commandItems = (System.Collections.ArrayList)commands != null ? (object[])((System.Collections.ArrayList)commands).ToArray(typeof(global::MenuReaders.Lab.Forms.ActionItem)) : null;
            // SetCommands and SetToolBands receive null when no child of that kind was present,
            // just as on the empty-element path.
            result.SetCommands((global::MenuReaders.Lab.Forms.ActionItem[])(object)ShrinkArray((System.Array)(object)commandItems, commandCount, typeof(global::MenuReaders.Lab.Forms.ActionItem), true));
            mainMenuItems = (System.Collections.ArrayList)mainMenus != null ? (object[])((System.Collections.ArrayList)mainMenus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuGroup)) : null;
            result.MainMenuDefs = (global::MenuReaders.Lab.Forms.MenuGroup[])(object)ShrinkArray((System.Array)(object)mainMenuItems, mainMenuCount, typeof(global::MenuReaders.Lab.Forms.MenuGroup), true);
            contextMenuItems = (System.Collections.ArrayList)contextMenus != null ? (object[])((System.Collections.ArrayList)contextMenus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuGroup)) : null;
            result.ContextMenuDefs = (global::MenuReaders.Lab.Forms.MenuGroup[])(object)ShrinkArray((System.Array)(object)contextMenuItems, contextMenuCount, typeof(global::MenuReaders.Lab.Forms.MenuGroup), true);
            toolBandItems = (System.Collections.ArrayList)toolBands != null ? (object[])((System.Collections.ArrayList)toolBands).ToArray(typeof(global::MenuReaders.Lab.Forms.ToolBandInfo)) : null;
            result.SetToolBands((global::MenuReaders.Lab.Forms.ToolBandInfo[])(object)ShrinkArray((System.Array)(object)toolBandItems, toolBandCount, typeof(global::MenuReaders.Lab.Forms.ToolBandInfo), true));
            // ReadEndElement consumes </CommandSet>, so the reader stands after it when the result
            // returns.
            ReadEndElement();
            return result;
        }

        /// <summary>
        /// Reads one Command element into an ActionItem. Callers pass isNullable as false, so it
        /// always returns an object.
        /// </summary>
        private MenuReaders.Lab.Forms.ActionItem ReadActionItem(bool isNullable, bool checkType)
        {
            global::System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType)
            {
                // A Command element's xsi:type, if present, must also be Command.
                if (xsiType == null || ((object)xsiType.Name == (object)this.commandId && (object)xsiType.Namespace == (object)this.emptyNamespaceId))
                { }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            global::MenuReaders.Lab.Forms.ActionItem result = new global::MenuReaders.Lab.Forms.ActionItem();
            // seen[0] to seen[6] guard the seven attributes, and seen[7] guards the Description
            // child. Only the first Description is taken, and any later one goes to UnknownNode.
            bool[] seen = new bool[8];
            // The loop visits each attribute once. The if-else chain tests names in a fixed order,
            // so the order of attributes in the document does not matter.
            while (Reader.MoveToNextAttribute())
                if (!seen[0] && (object)Reader.LocalName == (object)this.idId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // The Id attribute fills Name and the Text attribute fills Caption; attribute
                    // names and property names differ throughout this method.
                    result.Name = Reader.Value;
                    seen[0] = true;
                }
                else if (!seen[1] && (object)Reader.LocalName == (object)this.textId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    result.Caption = Reader.Value;
                    seen[1] = true;
                }
                else if (!seen[2] && (object)Reader.LocalName == (object)this.imageIndexId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // XmlConvert.ToInt32 throws on text that is not an integer in XML form, such
                    // as "3.0", and on values outside the Int32 range.
                    result.ImageIndex = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    seen[2] = true;
                }
                else if (!seen[3] && (object)Reader.LocalName == (object)this.checkedId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // XmlConvert.ToBoolean accepts only true, false, 1 and 0 once surrounding
                    // whitespace is trimmed; "True" throws.
                    result.Checked = System.Xml.XmlConvert.ToBoolean(Reader.Value);
                    seen[3] = true;
                }
                else if (!seen[4] && (object)Reader.LocalName == (object)this.enabledId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    result.Enabled = System.Xml.XmlConvert.ToBoolean(Reader.Value);
                    seen[4] = true;
                }
                else if (!seen[5] && (object)Reader.LocalName == (object)this.visibleId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    result.Visible = System.Xml.XmlConvert.ToBoolean(Reader.Value);
                    seen[5] = true;
                }
                else if (!seen[6] && (object)Reader.LocalName == (object)this.keysId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // Keys is turned into a Shortcut by name, for example Keys="CtrlS".
                    result.Shortcut = ReadShortcut(Reader.Value);
                    seen[6] = true;
                }
                else if (IsXmlnsAttribute(Reader.Name))
                {
                }
                else
                {
                    // An unknown attribute goes to UnknownNode. Attributes missing from the
                    // element leave the ActionItem's initial values in place.
                    UnknownNode(result);
                }
            Reader.MoveToElement();
            // An empty <Command .../> element has no Description, so Tag keeps its initial value.
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                return result;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            // Description is the only recognised child; any other element, or text, goes to
            // UnknownNode.
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (!seen[7] && (object)Reader.LocalName == (object)this.descriptionId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        // ReadElementString returns the element's text and moves past its end tag,
                        // so the MoveToContent below starts at the next sibling. A Description
                        // that holds child elements makes it throw.
                        result.Tag = Reader.ReadElementString();
                        seen[7] = true;
                    }
                    else
                    {
                        UnknownNode(result);
                    }
                }
                else
                {
                    UnknownNode(result);
                }
                Reader.MoveToContent();
            }
            ReadEndElement();
            return result;
        }

        /// <summary>
        /// Returns the Shortcut named by s, after checking s against a fixed table of accepted
        /// names. The check is case-sensitive: "CtrlS" passes and "ctrls" throws.
        /// </summary>
        private System.Windows.Forms.Shortcut ReadShortcut(string s)
        {
            // The table is built on first use and kept in ShortcutCache.Items for later calls. If two
            // threads get here together, each may build a table, and the last assignment is kept.
            if (ShortcutCache.Items == null)
            {
                // The 150 names added below fit within the initial capacity given here.
                System.Collections.Hashtable h = new System.Collections.Hashtable(302);
                // Below, the code only checks whether a key is present; the numbers stored as
                // values never reach the result.
                h.Add("None", 0);
                h.Add("CtrlA", 1);
                h.Add("CtrlB", 2);
                h.Add("CtrlC", 3);
                h.Add("CtrlD", 4);
                h.Add("CtrlE", 5);
                h.Add("CtrlF", 6);
                h.Add("CtrlG", 7);
                h.Add("CtrlH", 8);
                h.Add("CtrlI", 9);
                h.Add("CtrlJ", 10);
                h.Add("CtrlK", 11);
                h.Add("CtrlL", 12);
                h.Add("CtrlM", 13);
                h.Add("CtrlN", 14);
                h.Add("CtrlO", 15);
                h.Add("CtrlP", 16);
                h.Add("CtrlQ", 17);
                h.Add("CtrlR", 18);
                h.Add("CtrlS", 19);
                h.Add("CtrlT", 20);
                h.Add("CtrlU", 21);
                h.Add("CtrlV", 22);
                h.Add("CtrlW", 23);
                h.Add("CtrlX", 24);
                h.Add("CtrlY", 25);
                h.Add("CtrlZ", 26);
                h.Add("CtrlShiftA", 27);
                h.Add("CtrlShiftB", 28);
                h.Add("CtrlShiftC", 29);
                h.Add("CtrlShiftD", 30);
                h.Add("CtrlShiftE", 31);
                h.Add("CtrlShiftF", 32);
                h.Add("CtrlShiftG", 33);
                h.Add("CtrlShiftH", 34);
                h.Add("CtrlShiftI", 35);
                h.Add("CtrlShiftJ", 36);
                h.Add("CtrlShiftK", 37);
                h.Add("CtrlShiftL", 38);
                h.Add("CtrlShiftM", 39);
                h.Add("CtrlShiftN", 40);
                h.Add("CtrlShiftO", 41);
                h.Add("CtrlShiftP", 42);
                h.Add("CtrlShiftQ", 43);
                h.Add("CtrlShiftR", 44);
                h.Add("CtrlShiftS", 45);
                h.Add("CtrlShiftT", 46);
                h.Add("CtrlShiftU", 47);
                h.Add("CtrlShiftV", 48);
                h.Add("CtrlShiftW", 49);
                h.Add("CtrlShiftX", 50);
                h.Add("CtrlShiftY", 51);
                h.Add("CtrlShiftZ", 52);
                h.Add("F1", 53);
                h.Add("F2", 54);
                h.Add("F3", 55);
                h.Add("F4", 56);
                h.Add("F5", 57);
                h.Add("F6", 58);
                h.Add("F7", 59);
                h.Add("F8", 60);
                h.Add("F9", 61);
                h.Add("F10", 62);
                h.Add("F11", 63);
                h.Add("F12", 64);
                h.Add("ShiftF1", 65);
                h.Add("ShiftF2", 66);
                h.Add("ShiftF3", 67);
                h.Add("ShiftF4", 68);
                h.Add("ShiftF5", 69);
                h.Add("ShiftF6", 70);
                h.Add("ShiftF7", 71);
                h.Add("ShiftF8", 72);
                h.Add("ShiftF9", 73);
                h.Add("ShiftF10", 74);
                h.Add("ShiftF11", 75);
                h.Add("ShiftF12", 76);
                h.Add("CtrlF1", 77);
                h.Add("CtrlF2", 78);
                h.Add("CtrlF3", 79);
                h.Add("CtrlF4", 80);
                h.Add("CtrlF5", 81);
                h.Add("CtrlF6", 82);
                h.Add("CtrlF7", 83);
                h.Add("CtrlF8", 84);
                h.Add("CtrlF9", 85);
                h.Add("CtrlF10", 86);
                h.Add("CtrlF11", 87);
                h.Add("CtrlF12", 88);
                h.Add("CtrlShiftF1", 89);
                h.Add("CtrlShiftF2", 90);
                h.Add("CtrlShiftF3", 91);
                h.Add("CtrlShiftF4", 92);
                h.Add("CtrlShiftF5", 93);
                h.Add("CtrlShiftF6", 94);
                h.Add("CtrlShiftF7", 95);
                h.Add("CtrlShiftF8", 96);
                h.Add("CtrlShiftF9", 97);
                h.Add("CtrlShiftF10", 98);
                h.Add("CtrlShiftF11", 99);
                h.Add("CtrlShiftF12", 100);
                h.Add("Ins", 101);
                h.Add("CtrlIns", 102);
                h.Add("ShiftIns", 103);
                h.Add("Del", 104);
                h.Add("CtrlDel", 105);
                h.Add("ShiftDel", 106);
                h.Add("AltBksp", 107);
                h.Add("AltF1", 108);
                h.Add("AltF2", 109);
                h.Add("AltF3", 110);
                h.Add("AltF4", 111);
                h.Add("AltF5", 112);
                h.Add("AltF6", 113);
                h.Add("AltF7", 114);
                h.Add("AltF8", 115);
                h.Add("AltF9", 116);
                h.Add("AltF10", 117);
                h.Add("AltF11", 118);
                h.Add("AltF12", 119);
                h.Add("Alt0", 120);
                h.Add("Alt1", 121);
                h.Add("Alt2", 122);
                h.Add("Alt3", 123);
                h.Add("Alt4", 124);
                h.Add("Alt5", 125);
                h.Add("Alt6", 126);
                h.Add("Alt7", 127);
                h.Add("Alt8", 128);
                h.Add("Alt9", 129);
                h.Add("Ctrl0", 130);
                h.Add("Ctrl1", 131);
                h.Add("Ctrl2", 132);
                h.Add("Ctrl3", 133);
                h.Add("Ctrl4", 134);
                h.Add("Ctrl5", 135);
                h.Add("Ctrl6", 136);
                h.Add("Ctrl7", 137);
                h.Add("Ctrl8", 138);
                h.Add("Ctrl9", 139);
                h.Add("CtrlShift0", 140);
                h.Add("CtrlShift1", 141);
                h.Add("CtrlShift2", 142);
                h.Add("CtrlShift3", 143);
                h.Add("CtrlShift4", 144);
                h.Add("CtrlShift5", 145);
                h.Add("CtrlShift6", 146);
                h.Add("CtrlShift7", 147);
                h.Add("CtrlShift8", 148);
                h.Add("CtrlShift9", 149);
                // The table is published only after it is complete, so another call never sees a
                // partly filled table through ShortcutCache.Items.
                ShortcutCache.Items = h;
            }
            // A null s skips the lookup and throws just as an unknown name does.
            object value = s != null ? ShortcutCache.Items[s] : null;
            if (value == null) throw CreateUnknownConstantException(s, typeof(System.Windows.Forms.Shortcut));
            // The result comes from Enum.Parse on the same string. For "F5", the table confirms
            // the name and Enum.Parse returns Shortcut.F5.
            return (System.Windows.Forms.Shortcut)System.Enum.Parse(typeof(System.Windows.Forms.Shortcut), s);
        }

        /// <summary>
        /// Reads a MainMenu or ContextMenu element into a MenuGroup, which holds its Name attribute
        /// and a list of its Menu children.
        /// </summary>
        private MenuReaders.Lab.Forms.MenuGroup ReadMenuGroup(bool isNullable, bool checkType)
        {
            global::System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType)
            {
                // The xsi:type accepted here is MenuSet, not the element's own name.
                if (xsiType == null || ((object)xsiType.Name == (object)this.menuSetId && (object)xsiType.Namespace == (object)this.emptyNamespaceId))
                { }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            global::MenuReaders.Lab.Forms.MenuGroup result = new global::MenuReaders.Lab.Forms.MenuGroup();
            System.Collections.ArrayList menus = null;
            int menuCount = 0;
            bool[] seen = new bool[2];
            while (Reader.MoveToNextAttribute())
                if (!seen[0] && (object)Reader.LocalName == (object)this.nameId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // Name comes from the Name attribute here, whereas ActionItem and
                    // MenuItemConfig take their Name from Id.
                    result.Name = Reader.Value;
                    seen[0] = true;
                }
                else if (IsXmlnsAttribute(Reader.Name))
                {
                }
                else
                {
                    UnknownNode(result);
                }
            Reader.MoveToElement();
            // An empty group gets null in Menus, not an empty array.
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                object[] menuArray;
                menuArray = (System.Collections.ArrayList)menus != null ? (object[])((System.Collections.ArrayList)menus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuItemConfig)) : null;
                result.Menus = (global::MenuReaders.Lab.Forms.MenuItemConfig[])(object)ShrinkArray((System.Array)(object)menuArray, menuCount, typeof(global::MenuReaders.Lab.Forms.MenuItemConfig), true);
                return result;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if ((object)Reader.LocalName == (object)this.menuId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)menus == null) menus = new System.Collections.ArrayList();
                        // Each Menu child becomes a full MenuItemConfig, which may carry its own
                        // nested Menu children.
                        global::MenuReaders.Lab.Forms.MenuItemConfig item = (global::MenuReaders.Lab.Forms.MenuItemConfig)ReadMenuItem(false, true);
                        menus.Add(item);
                        menuCount++;
                    }
                    else
                    {
                        UnknownNode(result);
                    }
                }
                else
                {
                    UnknownNode(result);
                }
                Reader.MoveToContent();
            }
            object[] menuItems;
            menuItems = (System.Collections.ArrayList)menus != null ? (object[])((System.Collections.ArrayList)menus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuItemConfig)) : null;
            // The menus are set on Menus only once, after all children are read.
            result.Menus = (global::MenuReaders.Lab.Forms.MenuItemConfig[])(object)ShrinkArray((System.Array)(object)menuItems, menuCount, typeof(global::MenuReaders.Lab.Forms.MenuItemConfig), true);
            ReadEndElement();
            return result;
        }

        /// <summary>
        /// Reads a Menu element into a MenuItemConfig and reads its nested Menu children by calling
        /// itself. Each level of nesting in the document adds one call to the stack, so a submenu
        /// three levels deep runs three nested calls below the group.
        /// </summary>
        private MenuReaders.Lab.Forms.MenuItemConfig ReadMenuItem(bool isNullable, bool checkType)
        {
            global::System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType)
            {
                // The accepted xsi:type is MenuInfo.
                if (xsiType == null || ((object)xsiType.Name == (object)this.menuInfoId && (object)xsiType.Namespace == (object)this.emptyNamespaceId))
                { }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            global::MenuReaders.Lab.Forms.MenuItemConfig result = new global::MenuReaders.Lab.Forms.MenuItemConfig();
            System.Collections.ArrayList menus = null;
            int menuCount = 0;
            bool[] seen = new bool[6];
            while (Reader.MoveToNextAttribute())
                if (!seen[1] && (object)Reader.LocalName == (object)this.idId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // As for ActionItem, Id fills Name and Text fills Caption.
                    result.Name = Reader.Value;
                    seen[1] = true;
                }
                else if (!seen[2] && (object)Reader.LocalName == (object)this.textId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    result.Caption = Reader.Value;
                    seen[2] = true;
                }
                else if (!seen[3] && (object)Reader.LocalName == (object)this.mergeOrderId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // MergeOrder takes any Int32 written in XML integer form, negative values
                    // included.
                    result.MergeOrder = System.Xml.XmlConvert.ToInt32(Reader.Value);
                    seen[3] = true;
                }
                else if (!seen[4] && (object)Reader.LocalName == (object)this.defaultId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // The Default attribute sets DefaultItem, under the same boolean rules as in
                    // ReadActionItem.
                    result.DefaultItem = System.Xml.XmlConvert.ToBoolean(Reader.Value);
                    seen[4] = true;
                }
                else if (!seen[5] && (object)Reader.LocalName == (object)this.radioCheckId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    result.RadioCheck = System.Xml.XmlConvert.ToBoolean(Reader.Value);
                    seen[5] = true;
                }
                else if (IsXmlnsAttribute(Reader.Name))
                {
                }
                else
                {
                    UnknownNode(result);
                }
            Reader.MoveToElement();
            // A leaf menu written as an empty element gets null in Menus.
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                object[] menuArray;
                menuArray = (System.Collections.ArrayList)menus != null ? (object[])((System.Collections.ArrayList)menus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuItemConfig)) : null;
                result.Menus = (global::MenuReaders.Lab.Forms.MenuItemConfig[])(object)ShrinkArray((System.Array)(object)menuArray, menuCount, typeof(global::MenuReaders.Lab.Forms.MenuItemConfig), true);
                return result;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if ((object)Reader.LocalName == (object)this.menuId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)menus == null) menus = new System.Collections.ArrayList();
                        // The recursive call reads the whole nested Menu element, end tag
                        // included, before this loop continues.
                        global::MenuReaders.Lab.Forms.MenuItemConfig item = (global::MenuReaders.Lab.Forms.MenuItemConfig)ReadMenuItem(false, true);
                        menus.Add(item);
                        menuCount++;
                    }
                    else
                    {
                        UnknownNode(result);
                    }
                }
                else
                {
                    UnknownNode(result);
                }
                Reader.MoveToContent();
            }
            object[] menuItems;
            menuItems = (System.Collections.ArrayList)menus != null ? (object[])((System.Collections.ArrayList)menus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuItemConfig)) : null;
            // Submenus are assigned to Menus once all children are read.
            result.Menus = (global::MenuReaders.Lab.Forms.MenuItemConfig[])(object)ShrinkArray((System.Array)(object)menuItems, menuCount, typeof(global::MenuReaders.Lab.Forms.MenuItemConfig), true);
            ReadEndElement();
            return result;
        }

        /// <summary>
        /// Reads a ToolBand element into a ToolBandInfo holding its Name, its Alignment and a list
        /// of its Item children.
        /// </summary>
        private MenuReaders.Lab.Forms.ToolBandInfo ReadToolBand(bool isNullable, bool checkType)
        {
            global::System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType)
            {
                // The accepted xsi:type is ToolSet.
                if (xsiType == null || ((object)xsiType.Name == (object)this.toolSetId && (object)xsiType.Namespace == (object)this.emptyNamespaceId))
                { }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            global::MenuReaders.Lab.Forms.ToolBandInfo result = new global::MenuReaders.Lab.Forms.ToolBandInfo();
            System.Collections.ArrayList items = null;
            int itemCount = 0;
            bool[] seen = new bool[3];
            while (Reader.MoveToNextAttribute())
                if (!seen[0] && (object)Reader.LocalName == (object)this.nameId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    result.Name = Reader.Value;
                    seen[0] = true;
                }
                else if (!seen[2] && (object)Reader.LocalName == (object)this.alignmentId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // Alignment accepts only Normal or Opposite, through ReadToolBarSide; any
                    // other text throws.
                    result.Alignment = ReadToolBarSide(Reader.Value);
                    seen[2] = true;
                }
                else if (IsXmlnsAttribute(Reader.Name))
                {
                }
                else
                {
                    UnknownNode(result);
                }
            Reader.MoveToElement();
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                object[] itemArray;
                itemArray = (System.Collections.ArrayList)items != null ? (object[])((System.Collections.ArrayList)items).ToArray(typeof(global::MenuReaders.Lab.Forms.ToolBandItem)) : null;
                result.Items = (global::MenuReaders.Lab.Forms.ToolBandItem[])(object)ShrinkArray((System.Array)(object)itemArray, itemCount, typeof(global::MenuReaders.Lab.Forms.ToolBandItem), true);
                return result;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if ((object)Reader.LocalName == (object)this.itemId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)items == null) items = new System.Collections.ArrayList();
                        // Each Item child is read by ReadToolBandItem into a ToolBandItem, in
                        // document order.
                        global::MenuReaders.Lab.Forms.ToolBandItem item = (global::MenuReaders.Lab.Forms.ToolBandItem)ReadToolBandItem(false, true);
                        items.Add(item);
                        itemCount++;
                    }
                    else
                    {
                        UnknownNode(result);
                    }
                }
                else
                {
                    UnknownNode(result);
                }
                Reader.MoveToContent();
            }
            object[] itemElements;
            itemElements = (System.Collections.ArrayList)items != null ? (object[])((System.Collections.ArrayList)items).ToArray(typeof(global::MenuReaders.Lab.Forms.ToolBandItem)) : null;
            // Items is null when the band has no Item children.
            result.Items = (global::MenuReaders.Lab.Forms.ToolBandItem[])(object)ShrinkArray((System.Array)(object)itemElements, itemCount, typeof(global::MenuReaders.Lab.Forms.ToolBandItem), true);
            ReadEndElement();
            return result;
        }

        /// <summary>
        /// Reads an Item element into a ToolBandItem. Its Menu children reuse ReadMenuItem, so a
        /// toolbar item can carry a full nested menu tree.
        /// </summary>
        private MenuReaders.Lab.Forms.ToolBandItem ReadToolBandItem(bool isNullable, bool checkType)
        {
            global::System.Xml.XmlQualifiedName xsiType = checkType ? GetXsiType() : null;
            bool isNull = false;
            if (isNullable) isNull = ReadNull();
            if (checkType)
            {
                // The accepted xsi:type is ToolBandItemInfo.
                if (xsiType == null || ((object)xsiType.Name == (object)this.toolBandItemInfoId && (object)xsiType.Namespace == (object)this.emptyNamespaceId))
                { }
                else
                    throw CreateUnknownTypeException(xsiType);
            }
            if (isNull) return null;
            global::MenuReaders.Lab.Forms.ToolBandItem result = new global::MenuReaders.Lab.Forms.ToolBandItem();
            System.Collections.ArrayList menus = null;
            int menuCount = 0;
            bool[] seen = new bool[5];
            while (Reader.MoveToNextAttribute())
                if (!seen[1] && (object)Reader.LocalName == (object)this.idId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // Id fills Name, and the Text attribute fills Text.
                    result.Name = Reader.Value;
                    seen[1] = true;
                }
                else if (!seen[2] && (object)Reader.LocalName == (object)this.textId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    result.Text = Reader.Value;
                    seen[2] = true;
                }
                else if (!seen[3] && (object)Reader.LocalName == (object)this.showTextId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // The ShowText attribute sets IsPrimary, under the same boolean rules as
                    // elsewhere.
                    result.IsPrimary = System.Xml.XmlConvert.ToBoolean(Reader.Value);
                    seen[3] = true;
                }
                else if (!seen[4] && (object)Reader.LocalName == (object)this.typeId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                {
                    // Type must be Standard, Control or Label, as checked by ReadItemKind.
                    result.ItemType = ReadItemKind(Reader.Value);
                    seen[4] = true;
                }
                else if (IsXmlnsAttribute(Reader.Name))
                {
                }
                else
                {
                    UnknownNode(result);
                }
            Reader.MoveToElement();
            // An Item with no content gets a null menu array in Menus.
            if (Reader.IsEmptyElement)
            {
                Reader.Skip();
                object[] menuArray;
                menuArray = (System.Collections.ArrayList)menus != null ? (object[])((System.Collections.ArrayList)menus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuItemConfig)) : null;
                result.Menus = (global::MenuReaders.Lab.Forms.MenuItemConfig[])(object)ShrinkArray((System.Array)(object)menuArray, menuCount, typeof(global::MenuReaders.Lab.Forms.MenuItemConfig), true);
                return result;
            }
            Reader.ReadStartElement();
            Reader.MoveToContent();
            while (Reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                if (Reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if ((object)Reader.LocalName == (object)this.menuId && (object)Reader.NamespaceURI == (object)this.emptyNamespaceId)
                    {
                        if ((object)menus == null) menus = new System.Collections.ArrayList();
                        // Each nested Menu is read completely, submenus included, before the next
                        // sibling is looked at.
                        global::MenuReaders.Lab.Forms.MenuItemConfig item = (global::MenuReaders.Lab.Forms.MenuItemConfig)ReadMenuItem(false, true);
                        menus.Add(item);
                        menuCount++;
                    }
                    else
                    {
                        UnknownNode(result);
                    }
                }
                else
                {
                    UnknownNode(result);
                }
                Reader.MoveToContent();
            }
            object[] menuItems;
            menuItems = (System.Collections.ArrayList)menus != null ? (object[])((System.Collections.ArrayList)menus).ToArray(typeof(global::MenuReaders.Lab.Forms.MenuItemConfig)) : null;
            // Menus is null when no Menu child was read.
            result.Menus = (global::MenuReaders.Lab.Forms.MenuItemConfig[])(object)ShrinkArray((System.Array)(object)menuItems, menuCount, typeof(global::MenuReaders.Lab.Forms.MenuItemConfig), true);
            ReadEndElement();
            return result;
        }

        /// <summary>
        /// Maps the Type attribute's text to ItemKind by exact, case-sensitive match; any other
        /// text, such as "label", throws.
        /// </summary>
        private MenuReaders.Lab.Forms.ItemKind ReadItemKind(string s)
        {
            switch (s)
            {
                case "Standard": return MenuReaders.Lab.Forms.ItemKind.Standard;
                case "Control": return MenuReaders.Lab.Forms.ItemKind.Control;
                case "Label": return MenuReaders.Lab.Forms.ItemKind.Label;
                default: throw CreateUnknownConstantException(s, typeof(MenuReaders.Lab.Forms.ItemKind));
            }
        }

        /// <summary>
        /// Maps the Alignment text to ToolBarSide the same way; "normal" throws because the match
        /// is case-sensitive.
        /// </summary>
        private MenuReaders.Lab.Forms.ToolBarSide ReadToolBarSide(string s)
        {
            switch (s)
            {
                case "Normal": return MenuReaders.Lab.Forms.ToolBarSide.Normal;
                case "Opposite": return MenuReaders.Lab.Forms.ToolBarSide.Opposite;
                default: throw CreateUnknownConstantException(s, typeof(MenuReaders.Lab.Forms.ToolBarSide));
            }
        }
        /// <summary>
        /// These fields hold atomized name strings filled by InitIDs. They are compared by
        /// reference with the reader's LocalName and NamespaceURI, so they must come from the same
        /// reader's NameTable.
        /// </summary>
        private string nameId;
        private string typeId;
        private string checkedId;
        private string menuSetId;
        private string enabledId;
        private string defaultId;
        private string showTextId;
        private string idId;
        private string itemId;
        private string alignmentId;
        private string radioCheckId;
        private string emptyNamespaceId;
        private string keysId;
        private string textId;
        private string toolSetId;
        private string toolBandItemInfoId;
        private string commandId;
        private string commandSetId;
        private string imageIndexId;
        private string mainMenuId;
        private string mergeOrderId;
        private string visibleId;
        private string toolBandId;
        private string menuInfoId;
        private string descriptionId;
        private string contextMenuId;
        private string menuId;
    }
}
