using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Workbench.Lab;

namespace MenuReaders.Lab.Forms
{
	/// <summary>
	/// Provides a container for registered commands and menus.
	/// </summary>
	public sealed class CommandSet : IDisposable
	{
		/// <summary>
		/// Gets or sets an array of registered menu commands.
		/// </summary>
		[XmlElement("Command")]
        public ActionItem[] Commands
        {
            get { return commands; }
            set { commands = value; }
        }
        /// <summary>
        /// Gets or sets an array of registered menu configurations.
        /// </summary>
        [XmlElement("MainMenu")]
        public MenuGroup[] MainMenuDefs
        {
            get { return mainMenuDefs; }
            set { mainMenuDefs = value; }
        }
        /// <summary>
        /// Gets or sets an array of registered ContextMenu configurations.
        /// </summary>
        [XmlElement("ContextMenu")]
        public MenuGroup[] ContextMenuDefs
        {
            get { return contextMenuDefs; }
            set { contextMenuDefs = value; }
        }
        /// <summary>
        /// Gets or sets the ToolBand configuration.
        /// </summary>
        [XmlElement("ToolBand")]
        public ToolBandInfo[] ToolBandDefs
        {
            get { return toolBandDefs; }
            set { toolBandDefs = value; }
        }
        #region Public Static Methods
        /// <summary>
		/// Gets the notification trigger of registered menu command events.
		/// Handlers registered here are called first.
		/// </summary>
        internal static event FormEventHandler CommandDispatching
        {
            add { commandDispatching += value; }
            remove { commandDispatching -= value; }
        }
        /// <summary>
        /// Gets the notification trigger of registered menu command events.
        /// Handlers registered here are called last.
        /// </summary>
        internal static event FormEventHandler GlobalCommandDispatched
        {
            add { globalCommandDispatched += value; }
            remove { globalCommandDispatched -= value; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Gets the main menu that is registered at a specific position.
        /// </summary>
        /// <param name="index">The index number.</param>
        /// <returns>The menu instance.</returns>
        public MainMenu GetMainMenu(int index)
        {
            return mainMenus[index];
        }
        /// <summary>
        /// Gets the main menu that is registered with a specific name.
        /// </summary>
        /// <param name="name">The menu identifier.</param>
        /// <returns>The menu instance or <b>null</b> if it does not exist.</returns>
        public MainMenu GetMainMenu(string name)
        {
            for (int i=0; i<mainMenus.Length; i++)
            {
                CommandMainMenu m = mainMenus[i];
                if (m.Id == name)
                {
                    return m;
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the context menu that is registered at a specific index position.
        /// </summary>
        /// <param name="index">The position index, which is not the same as the menu name (see also <see cref="CommandContextMenu.Id"/>).</param>
        /// <returns>The menu instance.</returns>
        public ContextMenu GetContextMenu(int index)
        {
            return contextMenus[index];
        }
        /// <summary>
        /// Gets the context menu that is registered with a specific name.
        /// </summary>
        /// <param name="name">The menu identifier.</param>
        /// <returns>The menu instance or <b>null</b> if it does not exist.</returns>
        public ContextMenu GetContextMenu(string name)
        {
            for (int i=0; i<contextMenus.Length; i++)
            {
                CommandContextMenu c = contextMenus[i];
                if (c.Id == name)
                {
                    return c;
                }
            }
            return null;
        }
        internal ArrayList FindToolBands(string name)
        {
            ArrayList list = new ArrayList();
            for (int i=0; i<toolBars.Length; i++)
            {
				ToolBarGroup c = toolBars[i];
				if (c.Name == name)
				{
					list.Add(c);
				}
            }
            return list;
        }
        /// <summary>
        /// Gets the command at the specified position.
        /// </summary>
        /// <param name="index">The index position.</param>
        /// <returns>The command instance.</returns>
        public ActionItem GetCommand(int index)
        {
            return commands[index];
        }
        /// <summary>
        /// Gets the command with the specified identifier.
        /// </summary>
        /// <param name="name">The command identifier.</param>
        /// <returns>The command instance or <b>null</b> if it does not exist.</returns>
        public ActionItem GetCommandByName(string name)
        {
            // A missing name gives null from the Hashtable, and the "as" cast also gives null for
            // entries that are not ActionItem.
            return commandTable[name] as ActionItem;
        }
        /// <summary>
        /// Gets the registered commands; the position of each is its <see cref="ActionItem.Index"/>.
        /// </summary>
        public ActionItem[] GetItems()
        {
            return commands;
        }
        internal void SetCommands(ActionItem[] value)
        {
            commands = (value != null) ? value : new ActionItem[0];
        }
        internal void SetToolBands(ToolBandInfo[] value)
        {
            toolBandDefs = (value != null) ? value : new ToolBandInfo[0];
        }
        /// <summary>
        /// Builds the runtime tables from the definitions read from XML: the name lookup, the
        /// owner and position of each command, and the menus and tool bars. Runs once.
        /// </summary>
        internal void Initialize()
        {
            if (initialized)
            {
                return;
            }
            commandTable = new Hashtable();
            for (int i=0; i<commands.Length; i++)
            {
                commands[i].index = i;
                commands[i].Group = this;
                commandTable[commands[i].Name] = commands[i];
            }
            MenuGroup[] mainDefs = (mainMenuDefs != null) ? mainMenuDefs : new MenuGroup[0];
            mainMenus = new CommandMainMenu[mainDefs.Length];
            for (int i=0; i<mainDefs.Length; i++)
            {
                mainMenus[i] = new CommandMainMenu(mainDefs[i], this);
            }
            MenuGroup[] contextDefs = (contextMenuDefs != null) ? contextMenuDefs : new MenuGroup[0];
            contextMenus = new CommandContextMenu[contextDefs.Length];
            for (int i=0; i<contextDefs.Length; i++)
            {
                contextMenus[i] = new CommandContextMenu(contextDefs[i], this);
            }
            toolBars = new ToolBarGroup[toolBandDefs.Length];
            for (int i=0; i<toolBandDefs.Length; i++)
            {
                toolBars[i] = new ToolBarGroup(toolBandDefs[i], this);
            }
            initialized = true;
        }
        internal void RaiseCommand(ActionItem cmd)
        {
            CommandEventArgs EventArgs = new CommandEventArgs(cmd);
            // The static dispatching handlers run first, then the handlers of this set, then the
            // global handlers; every raise creates new arguments, and a null command throws in the
            // CommandEventArgs constructor.
            if (commandDispatching != null)
            {
                commandDispatching(null, EventArgs);
            }
            if (commandInvoked != null)
            {
                commandInvoked(null, EventArgs);
            }
            if (globalCommandDispatched != null)
            {
                globalCommandDispatched(null, EventArgs);
            }
        }
        #endregion Public Methods
        #region IDisposable Implementation
        /// <summary>
        /// Disposes all the hold objects and internal resources.
        /// </summary>
        /// <remarks>
        /// Once disposed the methods cease to operate properly.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Commands only release their images here, because the arrays of menus and tool
                // bars are the objects owned by this set. Dispose expects those arrays to have
                // been created; when they are null, it throws NullReferenceException.
                for (int i=0; i<commands.Length; i++)
                {
					commands[i].ReleaseImage();
                }
                for (int i=0; i<mainMenus.Length; i++)
                {
					mainMenus[i].Dispose();
                }
				mainMenus = null;
                for (int i=0; i<contextMenus.Length; i++)
                {
					contextMenus[i].Dispose();
                }
				contextMenus = null;
                for (int i=0; i<toolBars.Length; i++)
                {
					// Only the tool bar buttons are disposed; the tool bar groups themselves are
					// just dropped with the array.
					foreach (ToolBarButton btn in toolBars[i].Buttons)
					{
						btn.Dispose();
					}
                }
				toolBars = null;
            }
        }
        #endregion
        #region Private Members
        #region Xml Data Holders
        private ActionItem[] commands = new ActionItem[0];
        private MenuGroup[] mainMenuDefs = new MenuGroup[0];
        private MenuGroup[] contextMenuDefs = new MenuGroup[0];
        private ToolBandInfo[] toolBandDefs = new ToolBandInfo[0];
        private CommandMainMenu[] mainMenus;
        private CommandContextMenu[] contextMenus;
        private ToolBarGroup[] toolBars;
        #endregion
        #region Private Fields
        private Hashtable commandTable;
        internal int imageOffset;
        private bool initialized;
        #endregion
        #endregion
        #region Event Triggers
        private static FormEventHandler commandDispatching;
        private static FormEventHandler globalCommandDispatched;
        private FormEventHandler commandInvoked;
        /// <summary>
        /// Gets the notification trigger of registered menu command events.
        /// </summary>
        public event FormEventHandler CommandInvoked
        {
            add { commandInvoked += value; }
            remove { commandInvoked -= value; }
        }
        #endregion
    }
    /// <summary>
    /// Represents a <see cref="TypeInfo"/> that implements extensions.
    /// </summary>
    internal class ProviderTypeInfo : TypeInfo
    {
        #region Constructors
        /// <summary>
        /// Constructs an empty instance.
        /// </summary>
        public ProviderTypeInfo()
        {
        }
        /// <summary>
        /// Constructs an instance by file.
        /// </summary>
        public ProviderTypeInfo(string name, string typeName, string file, string contextNames)
            : base(name, typeName, file)
        {
            // The list is wrapped in commas so that each name is bracketed. For example, "a,b"
            // becomes ",a,b,".
            contexts = "," + contextNames + ",";
        }
        /// <summary>
        /// Constructs an instance by type.
        /// </summary>
        public ProviderTypeInfo(string name, Type type, string contextNames)
            : base(name, type)
        {
            contexts = "," + contextNames + ",";
        }
        #endregion Constructors
        #region Public Properties
        /// <summary>
        /// Gets the currently active context provider... or <b>null</b> if there is none.
        /// </summary>
        public CommandHandler Provider
        {
            get
            {
                if (provider == null)
                {
                    // A failed or non-CommandHandler creation leaves provider null, so creation is
                    // tried again on the next access.
                    provider = CreateInstance() as CommandHandler;
                }
                return provider;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Tests the specified context string for inclusion in this extension.
        /// </summary>
        /// <param name="context">The context name to look for.</param>
        /// <returns><b>True</b> if successful.</returns>
        public bool MatchesContext(string context)
        {
            if (!TextUtil.IsEmpty(context))
            {
                // The search is a plain substring test on the wrapped list, so a context name that
                // is part of a listed name also matches unless the caller adds the commas.
                if (contexts.IndexOf(context) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Private Fields
        string contexts;
        CommandHandler provider;
        #endregion
    }
    /// <summary>
	/// Provides a container for extension types.
	/// </summary>
    public sealed class ProviderCollection
    {
        #region Constructor
        internal ProviderCollection()
        {
        }
        #endregion Constructor
        #region Public Methods
        /// <summary>
        /// Registers a file based extension.
        /// </summary>
        /// <param name="name">The extension identifier.</param>
        /// <param name="typeName">The fully qualified type identifier.</param>
        /// <param name="file">The file name, may be a combination of variable mask and
        /// relative path. Supports substitutions provided by <see cref="TextUtil"/>.</param>
        /// <param name="contextNames">A comma separated list of context names</param>
        public void Add(string name, string typeName, string file, string contextNames)
        {
            // Hashtable.Add throws ArgumentException when the name is already registered, so each
            // extension name can be added only once.
            providers.Add(name, new ProviderTypeInfo(name, typeName, file, contextNames));
        }
        /// <summary>
        /// Registers a type based extension.
        /// </summary>
        /// <param name="name">The extension identifier.</param>
        /// <param name="type">The type reflecting the extension.</param>
        /// <param name="contextNames">A comma separated list of context names</param>
        public void Add(string name, Type type, string contextNames)
        {
            providers.Add(name, new ProviderTypeInfo(name, type, contextNames));
        }
        #endregion Public Methods
        #region Internal Methods
        internal Hashtable InnerList
        {
            get { return providers; }
        }
        #endregion Internal Methods
        Hashtable providers = new Hashtable();
    }
    /// <summary>
	/// Provides a tool band item definition as a member of <see cref="CommandSet"/>.
	/// </summary>
	public class ToolBandItem
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets an array of <see cref="MenuItemConfig"/> definitions for this item.
        /// </summary>
        [XmlElement("Menu")]
        public MenuItemConfig[] Menus
        {
            get { return menus; }
            set { menus = value; }
        }
        private bool ShouldSerializeMenus()
        {
            if (menus == null)
            {
                return false;
            }
            // An empty array is not written as XML, so saved files contain no empty Menu elements.
            return (menus.Length != 0);
        }
        /// <summary>
        /// Gets or sets the name of the menu to merge with.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Gets or sets the fixed text of the item; "-" makes a separator. When empty the button
        /// takes the caption of its command.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        [XmlAttribute]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        /// <summary>
        /// Gets or sets the context name for context sensitive menu integration.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        [XmlAttribute]
        public string Context
        {
            get { return context; }
            set { context = value; }
        }
        /// <summary>
        /// Gets or sets a value determining if this is the primary item.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool IsPrimary
        {
            get { return isPrimary; }
            set { isPrimary = value; }
        }
        /// <summary>
        /// Gets or sets the item type.
        /// </summary>
        [System.ComponentModel.DefaultValue(ItemKind.Standard)]
        [XmlAttribute]
        public ItemKind ItemType
        {
            get { return itemType; }
            set { itemType = value; }
        }
        #endregion Public Properties
        #region Constructors
        /// <summary>
        /// Constructs an empty instance.
        /// </summary>
        public ToolBandItem()
        {
        }
        #endregion Constructors
        #region Private Members
        private bool isPrimary;
        private MenuItemConfig[] menus = new MenuItemConfig[0];
        private string name = "";
        private string context = "";
        private string text = "";
        private ItemKind itemType = default(ItemKind);
        #endregion Private Members
    }
    /// <summary>
	/// Provides helper to work with native Windows icons.
	/// </summary>
	public sealed class ShellIconHelper
	{
		#region Public Methods
		/// <summary>
		/// Gets the large icon of a specific file.
		/// </summary>
		/// <param name="sFileName">The fully qualified file name.</param>
		/// <returns>The icon object.</returns>
		public static Icon GetLargeIcon(string sFileName)
		{
			return GetIcon(sFileName, SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_LARGEICON);
		}
		/// <summary>
		/// Gets the small icon of a specific file.
		/// </summary>
		/// <param name="sFileName">The fully qualified file name.</param>
		/// <returns>The icon object.</returns>
		public static Icon GetSmallIcon(string sFileName)
		{
			return GetIcon(sFileName, SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_SMALLICON);
		}
		/// <summary>
		/// Gets the default icon of a specific file.
		/// </summary>
		/// <param name="sFileName">The fully qualified file name.</param>
		/// <returns>The icon object.</returns>
		public static Icon GetDefaultIcon(string sFileName)
		{
			// The default icon uses the same flags as the large icon.
			return GetIcon(sFileName, SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_LARGEICON);
		}
		private static Icon GetIcon(string sFileName, int uFlags)
		{
			// Off Windows (Mono) there is no shell32: no icon, the window keeps its default one.
			if (WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono) return null;
			ShellFileInfo shinfo = new ShellFileInfo();
			// With the file attributes flag the shell does not need the file to exist; the icon
			// comes from the name and the normal file attribute. The return value is not checked,
			// so a failed call leaves a zero handle.
			SHGetFileInfo(sFileName, FILE_ATTRIBUTE_NORMAL, ref shinfo,
				Marshal.SizeOf(shinfo), uFlags);
			// The Icon returned is a copy that owns its handle; the shell's handle is destroyed.
			Icon icon = (Icon)Icon.FromHandle(shinfo.IconHandle).Clone();
			DestroyIcon(shinfo.IconHandle);
			return icon;
		}
		#endregion Public Methods
		#region P/Invoke
		/// <summary>
		/// The struct uses ANSI strings with fixed lengths of 260 and 80 characters, so it must
		/// match the ANSI SHGetFileInfoA entry point.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
		private struct ShellFileInfo
		{
			public IntPtr IconHandle;
			public int IconIndex;
			public int Attributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string DisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string TypeName;
		};
		[DllImport("shell32.dll", EntryPoint = "SHGetFileInfoA", CharSet = CharSet.Ansi)]
		private static extern int SHGetFileInfo(string pszPath,
			int dwFileAttributes,
			ref ShellFileInfo psfi,
			int cbFileInfo,
			int uFlags);
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);
		#endregion
		private const short SHGFI_USEFILEATTRIBUTES = 0x0010;
		private const short SHGFI_ICON = 0x0100;     // get icon
		private const short FILE_ATTRIBUTE_NORMAL = 0x0080;
		private const short SHGFI_SMALLICON = 0x0001;    // get small icon
		private const short SHGFI_LARGEICON = 0x0000;    // get large icon
		private ShellIconHelper()
		{
		}
	}
    /// <summary>
	/// Provides notification parameter for extension command events.
	/// </summary>
	public class CommandEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Constructs an instance providing a command instance.
        /// </summary>
        /// <param name="cmd">The command instance.</param>
        public CommandEventArgs(ActionItem cmd)
        {
            if (cmd == null)
            {
                throw new ArgumentNullException("cmd");
            }
            command = cmd;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets the command instance providing command state and context information.
        /// </summary>
        public ActionItem Command
        {
            get { return command; }
        }
        /// <summary>
        /// Gets the command instance; its <see cref="ActionItem.Index"/> tells which command ran.
        /// </summary>
        public ActionItem GetItem()
        {
            return command;
        }
        #endregion
        #region Private Members
        private ActionItem command;
        #endregion
    }
    /// <summary>
	/// A serializer only supporting command definitions.
	/// </summary>
	internal sealed class CommandSetSerializer : XmlSerializer
    {
        #region Protected Methods
        protected override XmlSerializationReader CreateReader()
        {
            return new MenuXmlReader();
        }
        #endregion Protected Methods
        public override bool CanDeserialize(System.Xml.XmlReader xmlReader)
        {
            // Only a CommandSet element with no namespace is accepted.
            return xmlReader.IsStartElement("CommandSet", "");
        }
        #region Protected Methods
        protected override object Deserialize(XmlSerializationReader reader)
        {
            return (reader as MenuXmlReader).ReadRoot();
        }
        #endregion Protected Methods
    }
    /// <summary>
    /// Extends the standard <see cref="ListView"/> class.
    /// </summary>
    /// <remarks>
    /// Adds methods for manipulating items.
    /// </remarks>
    public class ReorderableListView : ListView
    {
        private const int WM_HSCROLL = 0x0114;
        private const int WM_VSCROLL = 0x0115;
        #region Constructors
        public ReorderableListView()
        {
            // Notify messages must be enabled; otherwise OnNotifyMessage never sees scroll
            // messages and Scrolled is not raised.
            SetStyle(ControlStyles.EnableNotifyMessage, true);
        }
        public ReorderableListView(bool withMessages)
        {
            if (withMessages)
            {
                SetStyle(ControlStyles.EnableNotifyMessage, true);
            }
        }
        #endregion Constructors
        #region Events
        public event EventHandler Scrolled { add { scrolled += value; } remove { scrolled -= value; } }
        #endregion Events
        #region Event Triggers
        protected override void OnNotifyMessage(Message m)
        {
            base.OnNotifyMessage(m);
            switch (m.Msg)
            {
            case WM_VSCROLL:
            case WM_HSCROLL:
                OnScroll(EventArgs.Empty);
                break;
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Selection change events are held back while a mouse button or key is down and raised
            // once when it is released, so a drag or key repeat yields one notification.
            BeginSuppressSelection();
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            EndSuppressSelection();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            BeginSuppressSelection();
            base.OnKeyDown(e);
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            EndSuppressSelection();
        }
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (suppressSelection == false)
            {
                base.OnSelectedIndexChanged(e);
            }
        }
        protected virtual void OnScroll(EventArgs e)
        {
            if (scrolled != null)
            {
                scrolled(this, e);
            }
        }
        #endregion Event Triggers
        #region Public Methods
        public void BeginSuppressSelection()
        {
            suppressSelection = true;
        }
        public void EndSuppressSelection()
        {
            suppressSelection = false;
            // A selection change is always raised when suppression ends, even if the selection did
            // not change.
            base.OnSelectedIndexChanged(EventArgs.Empty);
        }
        public bool CanMove(int direction)
        {
            return CanMove(this, direction);
        }
        public static bool CanMove(ListView lv, int direction)
        {
            bool value;
            if (lv.SelectedItems.Count > 0)
            {
                int count = lv.Items.Count;
                int min = count;
                int max = -1;
                foreach (ListViewItem itm in lv.SelectedItems)
                {
                    int index = itm.Index;
                    if (index < min)
                    {
                        min = index;
                    }
                    if (index > max)
                    {
                        max = index;
                    }
                }
                // The move is allowed only when the whole selected block stays in range. For
                // example, with 5 items and selected indices 1 and 4, direction +1 is refused
                // because 4+1 > 4, and direction -1 is allowed because 1-1 >= 0.
                value = (direction != 0 && (min + direction) >= 0 && !((max + direction) > (count - 1)));
            }
            else
            {
                value = false;
            }
            return value;
        }
        private static void MoveItem(ListViewItem itm, ArrayList list, int direction)
        {
            int index = itm.Index + direction;
            ListView lv = itm.ListView;
            // The item is deselected before removal and reselected after insertion so that
            // SelectedItems stays consistent during the move.
            itm.Selected = false;
            itm.Remove();
            lv.Items.Insert(index, itm);
            if (list != null)
            {
                // The list is kept in the same order as the view by matching on Tag, so it must
                // hold the tags in view order; Remove drops the first equal element.
                list.Remove(itm.Tag);
                list.Insert(index, itm.Tag);
            }
            itm.Selected = true;
        }
        public void MoveSelected(ArrayList list, int direction)
        {
            BeginSuppressSelection();
            MoveSelected(this, list, direction);
            EndSuppressSelection();
        }
        public static void MoveSelected(ListView lv, ArrayList list, int direction)
        {
            lv.BeginUpdate();
            int count = lv.SelectedItems.Count;
            ListViewItem[] items = new ListViewItem[count];
            lv.SelectedItems.CopyTo(items, 0);
            // Moving up goes through the items from the top and moving down from the bottom, so a
            // moved item never takes the slot of a selected item that has not moved yet.
            if (direction < 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    MoveItem(items[i], list, direction);
                }
            }
            else if (direction > 0)
            {
                for (int i = count - 1; i >= 0; i--)
                {
                    MoveItem(items[i], list, direction);
                }
            }
            lv.EndUpdate();
        }
        public void SelectAll()
        {
            BeginSuppressSelection();
            SelectAll(this);
            EndSuppressSelection();
        }
        public static void SelectAll(ListView lv)
        {
            lv.BeginUpdate();
            foreach (ListViewItem item in lv.Items)
            {
                item.Selected = true;
            }
            lv.EndUpdate();
        }
        public void RemoveSelected()
        {
            BeginSuppressSelection();
            RemoveSelected(this);
            EndSuppressSelection();
        }
        public static void RemoveSelected(ListView lv)
        {
            if (lv != null && lv.SelectedItems.Count > 0)
            {
                // The first selected index is saved before removal so that the item now in that
                // spot, or the last item if the removal hit the end, gets selected.
                int index = lv.SelectedIndices[0];
                ListView.ListViewItemCollection items = lv.Items;
                lv.BeginUpdate();
                // Removal goes from the end backwards so that removing one item does not shift the
                // indices still to be visited.
                for (int i = (items.Count - 1); i >= 0; --i)
                {
                    if (items[i].Selected)
                    {
                        items.RemoveAt(i);
                    }
                }
                if (items.Count > 0)
                {
                    items[Math.Min(index, items.Count - 1)].Selected = true;
                }
                lv.EndUpdate();
            }
        }
        private bool suppressSelection;
        private EventHandler scrolled;
        #endregion Public Methods
    }
    /// <summary>
	/// Extends <see cref="MenuItem"/> by an optional external <see cref="ActionItem"/> instance.
	/// </summary>
	internal sealed class CommandMenuItem : MenuItem
    {
        #region Public Constants
        /// <summary>
		/// Indicates a line separator.
		/// </summary>
		public const string SeparatorText = "-";
        #endregion
        #region Private Constants
        private const int ImageSize = 16;
        private const uint MIIM_BITMAP = 0x80;
        private const int MIM_STYLE = 0x10;
        private const int MNS_CHECKORBMP = 0x04000000;
        private const int MNS_NOCHECK = unchecked((int)0x80000000);
        #endregion
        #region Public Constructors
        /// <summary>
        /// Constructs an instance with no external command.
        /// </summary>
        public CommandMenuItem()
        {
        }
        #endregion
        #region Static Constructor
        static CommandMenuItem()
        {
            // centerFormat is created before InitializeGraphics runs, and its alignment is set
            // afterwards; InitializeGraphics does not touch it, so this order is only convenience.
            centerFormat = new StringFormat();
            InitializeGraphics();
            centerFormat.Alignment = StringAlignment.Center;
            centerFormat.LineAlignment = StringAlignment.Center;
        }
        #endregion Static Constructor
        #region Internal Constructors
        public CommandMenuItem(MenuItemConfig mi, ActionItem cmd, bool isMainMenu)
        {
            if (mi == null)
            {
                throw new ArgumentNullException("MenuInfo");
            }
            base.MergeOrder = mi.MergeOrder;
            base.DefaultItem = mi.DefaultItem;
            if (cmd != null)
            {
                actionItem = cmd;
                base.Checked = actionItem.Checked;
                base.RadioCheck = mi.RadioCheck;
                base.Enabled = actionItem.Enabled;
                base.Visible = actionItem.Visible;
                if (isMainMenu)
                {
                    base.Shortcut = actionItem.Shortcut;
                }
                actionItem.CheckedChanged += OnCheckedChanged;
                actionItem.EnabledChanged += OnEnabledChanged;
                actionItem.VisibleChanged += OnVisibleChanged;
            }
            if (!TextUtil.IsEmpty(mi.Caption))
            {
                base.Text = mi.Caption;
            }
            else if (cmd != null)
            {
                string caption = cmd.Caption;
                if (!isMainMenu)
                {
                    // Strip shortcut description from text
                    int tabPosition = caption.IndexOf('\t');
                    if (tabPosition > 0)
                    {
                        base.Text = caption.Substring(0, tabPosition);
                    }
                    else
                    {
                        base.Text = caption;
                    }
                }
                else
                {
                    base.Text = caption;
                }
                actionItem.CaptionChanged += OnNameChanged;
                followsCaption = true;
            }
            // The "%MdiList%" placeholder is checked last so it replaces any text set above with
            // the localized window label.
            if (isMainMenu && mi.Caption == "%MdiList%")
            {
                base.Text = Strings.GetString("Label.Window");
                base.MdiList = true;
            }
            // Set merge type - unless no command is connected and it's not a separator
            base.MergeType = ((cmd != null || base.Text == SeparatorText || base.MergeOrder == 0) ?
                MenuMerge.Add : MenuMerge.MergeItems);
        }
        #endregion Internal Constructors
        #region Event Handlers
        private void OnVisibleChanged(object sender, EventArgs e)
        {
            base.Visible = actionItem.Visible;
        }
        private void OnNameChanged(object sender, EventArgs e)
        {
            base.Text = actionItem.Caption;
        }
        private void OnEnabledChanged(object sender, EventArgs e)
        {
            base.Enabled = actionItem.Enabled;
        }
        private void OnCheckedChanged(object sender, EventArgs e)
        {
            base.Checked = actionItem.Checked;
        }
        #endregion Event Handlers
        #region Protected Methods
        /// <summary>
        /// When a command is attached, Click handlers on this item are not raised; only the command
        /// is activated.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (actionItem != null)
            {
                actionItem.Activate();
            }
            else
            {
                base.OnClick(e);
            }
        }
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // The row is at least as tall as a 16 pixel image even when the menu font is smaller.
            e.ItemHeight = Math.Max(ImageSize, SystemInformation.MenuFont.Height);
            e.ItemWidth = 22;
            base.OnMeasureItem(e);
        }
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            bool command = (actionItem != null);
            if (base.Checked || (command && actionItem.ImageIndex >= 0))
            {
                bool selected = ((e.State & (DrawItemState.Selected | DrawItemState.HotLight)) != 0);
                Rectangle bounds = e.Bounds;
                // The bounds are pushed out slightly so the highlight frame covers the item edges;
                // inflate is the area inside that frame.
                bounds.X -= 2;
                bounds.Y -= 1;
                bounds.Width -= 2;
                bounds.Height += 2;
                Rectangle inflate = Rectangle.Inflate(bounds, -1, -1);
                int x = e.Bounds.Left;
                // The 16 pixel image is centered vertically in the item. For example, a 20 pixel
                // tall item puts it 2 pixels below the top.
                int y = e.Bounds.Top + ((e.Bounds.Height - ImageSize) / 2);
                // Draw hot border
                if (base.Checked)
                {
                    e.Graphics.DrawRectangle(SystemPens.Highlight, bounds.Left, bounds.Top, bounds.Width - 1, bounds.Height - 1);
                    if (SystemInformation.HighContrast == false)
                    {
                        e.Graphics.FillRectangle(checkedBrush, inflate);
                    }
                    else
                    {
                        e.Graphics.FillRectangle(SystemBrushes.Window, inflate);
                    }
                }
                else if (selected && (base.Enabled))
                {
                    // Fill menu item
                    if (command && actionItem.ImageIndex >= 0 && SystemInformation.HighContrast == false)
                    {
                        e.Graphics.FillRectangle(selectedBrush, inflate);
                    }
                }
                // Draw image or checkmarks
                if (command && actionItem.ImageIndex >= 0)
                {
                    // The command's image index is shifted by the offset of its command set, so
                    // several sets can share one image registry.
                    int imageIdx = actionItem.ImageIndex + actionItem.Group.imageOffset;
                    // Out-of-range indices are skipped rather than drawn, so a bad offset leaves
                    // the image area empty instead of throwing.
                    if (imageIdx < ImageRegistry.SharedImageList.Images.Count && imageIdx >= 0)
                    {
                        if (base.Enabled)
                        {
                            ImageRegistry.SharedImageList.Draw(e.Graphics, x, y, imageIdx);
                        }
                        else
                        {
                            ControlPaint.DrawImageDisabled(
                                e.Graphics,
                                ImageRegistry.SharedImageList.Images[imageIdx],
                                x, y,
                                e.BackColor);
                        }
                    }
                }
                else if (base.Checked)
                {
                    Brush foreBrush = SystemBrushes.FromSystemColor((base.Enabled ?
                        SystemColors.MenuText : SystemColors.GrayText));
                    if (base.RadioCheck)
                    {
                        // The radio and check glyphs are characters in the symbol fonts created in
                        // InitializeGraphics, so these strings and fonts must change together.
                        e.Graphics.DrawString("h", radioFont, foreBrush, inflate, centerFormat);
                    }
                    else
                    {
                        e.Graphics.DrawString("ü", checkFont, foreBrush, inflate, centerFormat);
                    }
                }
            }
        }
        protected override void OnPopup(EventArgs e)
        {
            base.OnPopup(e);
            // The native item info is refreshed on every popup, because enabled, checked and
            // visible state may have changed since the last time the menu was shown.
            UpdateNativeMenu(this, false);
        }
        #endregion Protected Methods
        #region Internal Methods
        internal static void InitializeGraphics()
        {
            // Earlier brushes and fonts are released first, so this method can run again when
            // system colors or metrics change.
            DisposeGraphics();
            Color selectedColor = ControlPaint.LightLight(ControlPaint.LightLight(SystemColors.Highlight));
            Color checkedColor = ControlPaint.LightLight(selectedColor);
            selectedBrush = new SolidBrush(selectedColor);
            checkedBrush = new SolidBrush(checkedColor);
            checkSize = SystemInformation.MenuCheckSize;
            checkSize.Width = Math.Max(ImageSize, checkSize.Width);
            checkSize.Height = Math.Max(ImageSize, checkSize.Height);
            checkFont = new Font("Wingdings", SystemInformation.MenuFont.Size * 0.9F, FontStyle.Bold);
            radioFont = new Font("Marlett", SystemInformation.MenuFont.SizeInPoints);
        }
        internal static void DisposeGraphics()
        {
            if (selectedBrush != null)
            {
                selectedBrush.Dispose();
            }
            if (checkedBrush != null)
            {
                checkedBrush.Dispose();
            }
            if (checkFont != null)
            {
                checkFont.Dispose();
            }
            if (radioFont != null)
            {
                radioFont.Dispose();
            }
        }
        internal static void UpdateNativeMenu(Menu owner, bool propagate)
        {
            NativeMethods.MENUITEMINFO miinfo = new NativeMethods.MENUITEMINFO();
            miinfo.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.MENUITEMINFO));
            miinfo.fMask = MIIM_BITMAP;
            // Major version above 5 is treated as the newer menu style, where per-item bitmaps are
            // used without forcing the menu style change made at the end.
            bool isXp = (Environment.OSVersion.Version.Major > 5);
            int count = 0;
            // pos counts only visible items, because the native menu position has to match the
            // visible entries, not the managed collection index.
            uint pos = 0;
            // Plain menu items among the children, such as the window entries the framework adds
            // to a "%MdiList%" menu, get no bitmap but still take a native position.
            foreach (MenuItem item in owner.MenuItems)
            {
                CommandMenuItem mi = item as CommandMenuItem;
                if (mi == null)
                {
                    if (item.Visible)
                    {
                        ++pos;
                    }
                    continue;
                }
                mi.SyncState();
                if (mi.Visible)
                {
                    bool hasCommand = (mi.actionItem != null);
                    // Separators are skipped because they carry no bitmap, but they still advance
                    // the position below.
                    if ((mi.Checked || hasCommand) && mi.Text != SeparatorText)
                    {
                        if (mi.Enabled)
                        {
                            if (isXp == false)
                            {
                                miinfo.hbmpItem = -1;
                            }
                            else if (hasCommand)
                            {
                                miinfo.hbmpItem = (int)mi.actionItem.bitmapHandle;
                            }
                            count++;
                        }
                        else if (hasCommand && mi.actionItem.Checked != null)
                        {
                            miinfo.hbmpItem = (int)mi.actionItem.bitmapHandle;
                            count++;
                        }
                        else
                        {
                            miinfo.hbmpItem = 0;
                        }
                        NativeMethods.SetMenuItemInfo(owner.Handle, pos, true, ref miinfo);
                    }
                    else if (mi.IsParent)
                    {
                        if (propagate)
                        {
                            UpdateNativeMenu(mi, propagate);
                        }
                    }
                    ++pos;
                }
            }
            // The menu style is changed only when at least one item received a bitmap on the older
            // style, so menus without images keep their normal check column.
            if (isXp == false && count > 0)
            {
                NativeMethods.MENUINFO lpcmi = new NativeMethods.MENUINFO();
                lpcmi.cbSize = Marshal.SizeOf(typeof(NativeMethods.MENUINFO));
                lpcmi.fMask = MIM_STYLE;
                // The check column is dropped and check marks and bitmaps share one column, which
                // is what the owner-drawn image and check rendering relies on.
                lpcmi.dwStyle |= MNS_NOCHECK | MNS_CHECKORBMP;
                NativeMethods.SetMenuInfo(owner.Handle, ref lpcmi);
            }
        }
        /// <summary>
        /// Merged menus hold clones, which do not follow the change events of their command, so
        /// the command state (and a caption the item shows) is copied to the item when its menu
        /// opens.
        /// </summary>
        private void SyncState()
        {
            if (actionItem != null)
            {
                base.Checked = actionItem.Checked;
                base.Enabled = actionItem.Enabled;
                base.Visible = actionItem.Visible;
                if (followsCaption && base.Text != actionItem.Caption)
                {
                    base.Text = actionItem.Caption;
                }
            }
        }
        public override MenuItem CloneMenu()
        {
            CommandMenuItem mi = new CommandMenuItem();
            mi.CloneMenu(this);
            // The clone shares the same action item, so clicking a merged or cloned item still
            // activates that command; the state change handlers stay attached only to the original
            // item.
            mi.actionItem = actionItem;
            mi.followsCaption = followsCaption;
            return mi;
        }
        public override MenuItem MergeMenu()
        {
            CommandMenuItem mi = new CommandMenuItem();
            mi.MergeMenu(this);
            mi.actionItem = actionItem;
            mi.followsCaption = followsCaption;
            return mi;
        }
        #endregion
        #region Object Members
        private static Size checkSize;
        private static StringFormat centerFormat;
        private static Font checkFont;
        private static Font radioFont;
        private static SolidBrush selectedBrush;
        private static SolidBrush checkedBrush;
        private ActionItem actionItem;
        /// <summary>
        /// The text is the command's caption (no text of its own in the menu XML), so it changes
        /// with the caption.
        /// </summary>
        private bool followsCaption;
        #endregion Object Members
    }
    /// <summary>
    /// A helper class to manage a list of <see cref="HighlightConfiguration"/> instances.
    /// </summary>
    internal partial class HighlightSet
    {
        [XmlElement("HighlightConfiguration",
            typeof(HighlightConfiguration))]
        public HighlightConfiguration[] Configurations;
        #region Constructors
        public HighlightSet()
        {
            Configurations = new HighlightConfiguration[0];
        }
        #endregion
        #region Internal Methods
        public static void EnsureLoaded(string relativePath, string appRoot, string userRoot)
        {
            // Only the first call loads; later calls with other paths are ignored while loaded is
            // set.
            if (!loaded)
            {
                LoadSets(relativePath, appRoot, userRoot);
            }
        }
        public static HighlightConfiguration FindByLanguage(string lang)
        {
            // The primary set is searched before the fallback set, so a primary configuration
            // overrides a fallback one for the same language.
            foreach (HighlightConfiguration c in primarySet.Configurations)
            {
                // This is a plain substring test, so a language code that is part of a longer code
                // listed in Languages also matches.
                if (c.Languages.IndexOf(lang) >= 0)
                {
                    return c;
                }
            }
            foreach (HighlightConfiguration c in fallbackSet.Configurations)
            {
                if (c.Languages.IndexOf(lang) >= 0)
                {
                    return c;
                }
            }
            return null;
        }
        internal static HighlightConfiguration FindByExtension(string path)
        {
            // The trailing semicolon keeps a short extension from matching inside a longer one;
            // ".c;" does not match ".cs;". The extension is lowercased, so Extensions must be
            // stored in lowercase to match.
            string ext = Path.GetExtension(path).ToLower(CultureInfo.InstalledUICulture) + ";";
            // A path without an extension matches no configuration.
            if (ext == ";")
                return null;
            foreach (HighlightConfiguration c in primarySet.Configurations)
            {
                if (c.Extensions.IndexOf(ext) >= 0)
                {
                    return c;
                }
            }
            foreach (HighlightConfiguration c in fallbackSet.Configurations)
            {
                if (c.Extensions.IndexOf(ext) >= 0)
                {
                    return c;
                }
            }
            return null;
        }
        #endregion
        private static bool loaded;
        private static HighlightSet fallbackSet = new HighlightSet();
        private static HighlightSet primarySet = new HighlightSet();
    }
    /// <summary>
    /// Provides highlighting definitions for RTF text.
    /// </summary>
    public class HighlightConfiguration
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the <see cref="SyntaxStyle"/> for key words.
        /// </summary>
        [XmlElement("KeywordFormat",
            typeof(SyntaxStyle))]
        public SyntaxStyle[] KeywordFormats = new SyntaxStyle[0];
        /// <summary>
        /// Gets or sets the <see cref="SyntaxStyle"/> for attached span pairs.
        /// </summary>
        [XmlElement("SpanFormat",
            typeof(SyntaxStyle))]
        public SyntaxStyle[] SpanFormats = new SyntaxStyle[0];
        /// <summary>
        /// Gets or sets the name identifier for the current object.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Gets or sets a list of file extensions, each terminated by a semicolon.
        /// Highlighting will be applied to all files matching any
        /// of the extensions.
        /// </summary>
        [XmlAttribute]
        public string Extensions
        {
            get { return extensions; }
            set { extensions = value; }
        }
        /// <summary>
        /// Gets or sets a list of language codes.
        /// Highlighting will be applied if the document is written in
        /// any of the languages defined using this property.
        /// </summary>
        [XmlAttribute]
        public string Languages
        {
            get { return languages; }
            set { languages = value; }
        }
        /// <summary>
        /// Gets or sets a regular expression that is used to
        /// extract the keywords for color mapping.
        /// </summary>
        public string Keywords
        {
            get { return keywords; }
            set { keywords = value; }
        }
        /// <summary>
        /// Gets or sets a value determining if keyword lookups
        /// are case insensitive.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool CaseInsensitive
        {
            get { return caseInsensitive; }
            set { caseInsensitive = value; }
        }
        #endregion
        #region Public Methods
        #region Internal Properties
        internal Regex StringRx
        {
            get
            {
                if (stringRx == null)
                {
                    string re = null;
                    if (Keywords != null)
                    {
                        re = "|";
                    }
                    // When Keywords is null the pattern is only the word rule, so every word
                    // becomes a match and EvaluateMatch hands it to the replacement lookup; with
                    // Keywords set, the "|" joins the two so the keyword alternatives are tried
                    // first at each position.
                    stringRx = new Regex(Keywords + re + @"(?<!\\)\b\w+",
                        RegexOptions.Compiled | RegexOptions.Multiline);
                }
                return stringRx;
            }
        }
        #endregion
        #region Internal Methods
        internal string LookupReplacement(string word)
        {
            // A word that is not a registered keyword is returned unchanged, so the replacement
            // never loses text.
            object replacement = replacements[word];
            if (replacement == null)
            {
                // This is also reached when no replacement is registered for the word.
                return word;
            }
            return replacement.ToString();
        }
        internal string EvaluateMatch(Match m)
        {
            for (int i=0; i<SpanFormats.Length; i++)
            {
                // The first span format whose start token opens the match wins, so the order of
                // SpanFormats decides ties between overlapping start tokens.
                if (m.Value.StartsWith(SpanFormats[i].StartToken()))
                {
                    return SpanFormats[i].WrapToken(m.Value);
                }
            }
            return LookupReplacement(m.Value);
        }
        internal string Highlight(string text)
        {
            if (StringRx != null)
            {
                // The color table is inserted once, just before the first occurrence of the view
                // kind control word; a document without that word gets no color table, but its
                // words are still replaced.
                text = text.Replace(@"\viewkind", BuildColorTable() + "\n" + @"\viewkind");
                return StringRx.Replace(text, EvaluateMatch);
            }
            else
            {
                return text;
            }
        }
        internal void PrepareReplacements()
        {
            if (!prepared)
            {
                if (caseInsensitive)
                {
                    // A case-insensitive table is built with invariant culture rules, so keyword
                    // matching does not change with the user's culture.
                    replacements = new Hashtable(100,
                        new CaseInsensitiveHashCodeProvider(CultureInfo.InvariantCulture),
                        new CaseInsensitiveComparer(CultureInfo.InvariantCulture));
                }
                else
                {
                    replacements = new Hashtable(100);
                }
                // Index 0 is the default color in the RTF table, so formats start at 1; keyword
                // formats take 1..n and span formats follow, the same order BuildColorTable writes
                // them. For example, two keyword formats and one span format give indices 1, 2 and
                // 3.
                int index = 1;
                for (int i=0; i<KeywordFormats.Length; i++)
                {
                	KeywordFormats[i].RegisterKeywords(replacements, index, false);
                    index++;
                }
                for (int i=0; i<SpanFormats.Length; i++)
                {
                	SpanFormats[i].RegisterKeywords(null, index, true);
                    index++;
                }
                prepared = true;
            }
        }
        /// <summary>
        /// Gets the RTF color table of the current format highlighting.
        /// </summary>
        internal string BuildColorTable()
        {
            // The table opens with an empty entry ending in ";" so that index 0 stays the default
            // color and the entries match the indices assigned in PrepareReplacements.
            StringBuilder sb = new StringBuilder("{\\colortbl ;");
            foreach (SyntaxStyle k in KeywordFormats)
            {
                sb.AppendFormat(@"\red{0}\green{1}\blue{2};",
                    k.Color.R,
                    k.Color.G,
                    k.Color.B);
            }
            foreach (SyntaxStyle k in SpanFormats)
            {
                sb.AppendFormat(@"\red{0}\green{1}\blue{2};",
                    k.Color.R,
                    k.Color.G,
                    k.Color.B);
            }
            sb.Append("}");
            return sb.ToString();
        }
        #endregion
        #endregion
        #region Constructor
        /// <summary>
        /// Creates an empty instance.
        /// </summary>
        public HighlightConfiguration()
        {
        }
        #endregion
        #region Private Fields
        private string name = null;
        private string extensions = null;
        private string languages = null;
        private string keywords = null;
        private bool caseInsensitive = false;
        private Regex stringRx = null;
        private Hashtable replacements = null;
        private bool prepared = false;
        #endregion
    }
}
