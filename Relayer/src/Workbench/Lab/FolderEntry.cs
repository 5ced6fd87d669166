using System;

namespace Workbench.Lab
{
	/// <summary>
	/// A name with a value: a property read by ObjectStorage.ReadProperties, a plot parameter, or
	/// a folder shortcut of the file dialogs (menu text and folder path).
	/// </summary>
	public class FolderEntry
	{
		private string name;
		private object value;

		/// <summary>
		/// For the XML serializer.
		/// </summary>
		public FolderEntry()
		{
		}

		public FolderEntry(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public string GetName()
		{
			return name;
		}

		public object GetValue()
		{
			return value;
		}
	}
}
