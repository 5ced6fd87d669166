using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace Workbench.Lab
{
	#region UserSettings Class

	/// <summary>Represents a persistable type that stores user and application settings.</summary>
	public class UserSettings
	{
		#region Fields

		private StringCollection recentFiles = new StringCollection();
		private bool statusBarVisible = true;
		private bool showToolBar = true;
		private bool toolBarVisible = true;
		/// <summary>
		/// Size.Empty (0, 0) marks a window size that has not been saved yet.
		/// </summary>
		private Size clientSize = Size.Empty;
		private Point clientLocation;
		private FormWindowState clientState = FormWindowState.Normal;
		private View filesIconArrange = View.LargeIcon;
		private DocumentLayout docLayout = DocumentLayout.Tabbed;
		private FormWindowState docState = FormWindowState.Normal;

		#endregion

		#region Methods

		/// <summary>Adds a file to the Recent File list.</summary>
		/// <param name="value">The name of the file.</param>
		/// <param name="sort">True to raise already listed file names to the top; otherwise, false
		/// to leave already listed file names where they are.</param>
		internal void AddRecentFile(string value, bool sort)
		{
			// NOTE  File name comparison are performed primitively using lower-case names,
			//       because it is the shortest way to normalize what could
			//       be different name representations...
			string lowerValue = value.ToLower(CultureInfo.CurrentUICulture);
			// A case-sensitive file system (Mono off Windows) needs the name as it is.
			if (WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono)
				lowerValue = value;
			// On Windows names are stored in lower case, so a later lookup of the same file
			// matches regardless of case; under Mono they are stored as they are.
			int index = recentFiles.IndexOf(lowerValue);
			if (index >= 0)
			{
				if (sort)
				{
					// The recent file name is found on the list, move to top if sorting
					recentFiles.RemoveAt(index);
					// Resetting index makes the block below insert the name again at the top.
					index = -1;
				}
			}
			if (index < 0)
			{
				// Insert unseen recent file at the top of the list
				recentFiles.Insert(0, lowerValue);
				// and limit the list to 32 recent files
				while (recentFiles.Count > 32)
				{
					// The list keeps at most 32 names; the oldest ones are removed from the end.
					recentFiles.RemoveAt(32);
				}
			}
		}

		#endregion
		
		#region Properties

		/// <summary>Gets Recent File list.</summary>
		/// <value>A string collection object <see cref="StringCollection"/> containing all the last
		/// names of files previously opened by the user.</value>
		[XmlArrayItem(
			"RecentFile",
			typeof(string)
		)]
		public StringCollection RecentFiles
		{
			get
			{
				return this.recentFiles;
			}
		}

		/// <summary>Gets or sets a value indicating whether status bar is visible.</summary>
		[DefaultValue(true)]
		public bool StatusBarVisible
		{
			get
			{
				return this.statusBarVisible;
			}
			set
			{
				this.statusBarVisible = value;
			}
		}

		/// <summary>Gets or sets a value indicating whether tool bar is shown.</summary>
		[DefaultValue(true)]
		public bool ShowToolBar
		{
			get
			{
				return this.showToolBar;
			}
			set
			{
				this.showToolBar = value;
			}
		}

		/// <summary>Gets or sets a value indicating whether tool bar is visible.</summary>
		[DefaultValue(true)]
		public bool ToolBarVisible
		{
			get
			{
				return this.toolBarVisible;
			}
			set
			{
				this.toolBarVisible = value;
			}
		}

		/// <summary>Gets or sets the application window dimensions.</summary>
		public Size WindowSize
		{
			get
			{
				return this.clientSize;
			}
			set
			{
				this.clientSize = value;
			}
		}

		/// <summary>Gets or sets the application window location.</summary>
		public Point WindowLocation
		{
			get
			{
				return this.clientLocation;
			}
			set
			{
				this.clientLocation = value;
			}
		}

		/// <summary>Gets or sets the application window state.</summary>
		/// <value>One of the <see cref="FormWindowState"/> values. The default is <see cref="FormWindowState.Normal"/>.</value>
		[DefaultValue(FormWindowState.Normal)]
		public FormWindowState WindowState
		{
			get
			{
				return this.clientState;
			}
			set
			{
				this.clientState = value;
			}
		}

		/// <summary>Gets or sets the new generic designer view arrangement.</summary>
		/// <value>One of the <see cref="View"/> values. The default is <see cref="View.LargeIcon"/>.</value>
		[DefaultValue(View.LargeIcon)]
		public View FileViewMode
		{
			get
			{
				return this.filesIconArrange;
			}
			set
			{
				this.filesIconArrange = value;
			}
		}

		/// <summary>Gets or sets the document interface style.</summary>
		/// <value>One of the <see cref="DocumentLayout"/> values. The default is <see cref="DocumentLayout.Tabbed"/>.</value>
		[DefaultValue(DocumentLayout.Tabbed)]
		public DocumentLayout DocumentLayout
		{
			get
			{
				return this.docLayout;
			}
			set
			{
				this.docLayout = value;
			}
		}

		/// <summary>Gets or sets the document window state.</summary>
		/// <value>One of the <see cref="FormWindowState"/> values. The default is <see cref="FormWindowState.Normal"/>.</value>
		[DefaultValue(FormWindowState.Normal)]
		public FormWindowState MdiChildState
		{
			get
			{
				return this.docState;
			}
			set
			{
				this.docState = value;
			}
		}

		#endregion
	}

	#endregion

	#region XmlSerializer Derivatives

	// This set of XML serializer classes allows for serialization of the UserSettings
	// class including WinForms types, such as Size and Point

	internal class UserSettingsWriter : XmlSerializationWriter 
	{
		#region Methods

		/// <summary>
		/// Writes the settings element by hand; enum values that equal their defaults are left out.
		/// </summary>
		void Write2_UserSettings(string n, string ns, UserSettings o, bool isNullable, bool needType) {
			if ((object)o == null) {
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			// Only the exact UserSettings type may be written without an xsi:type; any subclass
			// throws.
			if (!needType) {
				System.Type type = o.GetType();
				if (type != typeof(UserSettings)) throw CreateUnknownTypeException(o);
			}
			
			WriteStartElement(n, ns, o, false, null);
			if (needType) WriteXsiType(@"UserSettings", @"");
			StringCollection recentFiles = o.RecentFiles;

			if (recentFiles != null) {
			WriteStartElement(@"RecentFiles", @"", null, false);
			for (int ia = 0; ia < recentFiles.Count; ++ia)
				WriteNullableStringLiteral(@"RecentFile", @"", recentFiles[ia]);
			WriteEndElement();
			}
			if (!o.StatusBarVisible) WriteElementStringRaw(@"ToolBarVisible", @"", XmlConvert.ToString(o.StatusBarVisible));
			WriteElementStringRaw(@"StatusBarVisible", @"", XmlConvert.ToString(o.ShowToolBar));
			Write3_Size(@"WindowSize", @"", o.WindowSize, false);
			Write4_Point(@"WindowLocation", @"", o.WindowLocation, false);
			WriteElementString(@"WindowState", @"", WriteXmlFormWindowState(o.WindowState));
			// Writing only values that differ from the default keeps the file small; a reader has
			// to assume the default when an element is absent.
			if (o.FileViewMode != View.LargeIcon)
				WriteElementString(@"NewFileIconArrange", @"", WriteXmlView(o.FileViewMode));
			if (o.DocumentLayout != DocumentLayout.Tabbed)
				WriteElementString(@"DocumentLayout", @"", WriteXmlDocumentLayout(o.DocumentLayout));
			if (o.MdiChildState != FormWindowState.Normal)
				WriteElementString(@"MdiChildState", @"", WriteXmlFormWindowState(o.MdiChildState));
			WriteEndElement(o);
		}
		
		void Write3_Size(string n, string ns, System.Drawing.Size o, bool needType)
		{
			if (!needType)
			{
				System.Type type = o.GetType();
				if (type != typeof(System.Drawing.Size))
					throw CreateUnknownTypeException(o);
			}
			WriteStartElement(n, ns, o, false, null);
			if (needType) WriteXsiType(@"Size", @"");
			WriteElementStringRaw(@"Width", @"", XmlConvert.ToString(o.Width));
			WriteElementStringRaw(@"Height", @"", XmlConvert.ToString(o.Height));
			WriteEndElement(o);
		}
			
		void Write4_Point(string n, string ns, System.Drawing.Point o, bool needType) {
			if (!needType) {
				System.Type type = o.GetType();
				if (type != typeof(System.Drawing.Point)) throw CreateUnknownTypeException(o);
			}
			
			WriteStartElement(n, ns, o, false, null);
			if (needType) WriteXsiType(@"Point", @"");
			WriteElementStringRaw(@"X", @"", XmlConvert.ToString(o.X));
			WriteElementStringRaw(@"Y", @"", XmlConvert.ToString(o.Y));
			WriteEndElement(o);
		}

		string WriteXmlFormWindowState(FormWindowState v)
		{
			string s = null;
			switch (v) {
			case FormWindowState.Normal: s = @"Normal"; break;
			case FormWindowState.Minimized: s = @"Minimized"; break;
			case FormWindowState.Maximized: s = @"Maximized"; break;
			// An enum value with no name is written as its number.
			default: s = ((long)v).ToString(); break;
			}
			return s;
		}

		string WriteXmlView(View v)
		{
			string s = null;
			switch (v) {
			case View.LargeIcon: s = @"LargeIcon"; break;
			case View.Details: s = @"Details"; break;
			case View.SmallIcon: s = @"SmallIcon"; break;
			case View.List: s = @"List"; break;
			default: s = ((long)v).ToString(); break;
			}
			return s;
		}

		string WriteXmlDocumentLayout(DocumentLayout v)
		{
			string s = null;
			switch (v) {
			case DocumentLayout.Tabbed: s = @"Tabbed"; break;
			case DocumentLayout.Windowed: s = @"Windowed"; break;
			default: s = ((long)v).ToString(); break;
			}
			return s;
		}

		protected override void InitCallbacks()
		{
		}

		#endregion
		
		#region Methods

		/// <summary>Serializes the XML type definition for user settings record.</summary>
		/// <param name="o">Object to serialize.</param>
		public void WriteObject(object o)
		{
			WriteStartDocument();
			if (o == null)
			{
				WriteNullTagLiteral("UserSettings", "");
				return;
			}
			TopLevelElement();
			// The cast throws InvalidCastException for any object that is not a UserSettings.
			Write2_UserSettings("UserSettings", "", (UserSettings)o, true, false);
		}

		#endregion
	}

	internal sealed class UserSettingsSerializer : XmlSerializer
	{
		#region Methods

		protected override System.Xml.Serialization.XmlSerializationReader CreateReader() {
			return new UserSettingsReader();
		}

		public override bool CanDeserialize(System.Xml.XmlReader xmlReader) {
			// Only documents whose root element is UserSettings with an empty namespace are
			// accepted.
			return xmlReader.IsStartElement(@"UserSettings", @"");
		}

		protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
			return (reader as UserSettingsReader).ReadRoot();
		}

		protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter() {
			return new UserSettingsWriter();
		}

		protected override void Serialize(object objectToSerialize, System.Xml.Serialization.XmlSerializationWriter writer) {
			(writer as UserSettingsWriter).WriteObject(objectToSerialize);
		}

		#endregion
	}

	#endregion
}
