using System;

namespace Workbench.Lab
{
	public interface FileEditor
	{
		void OpenFile(string fileName);
	}
	public interface BatchFileOpener
	{
		void OpenFiles(string [] fileNames);
	}

	[Flags]
	public enum DocumentAccess
	{
		None = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 4,
		Option4 = 8
	}

	public enum DocumentLayout
	{
		Tabbed = 0,
		Windowed = 1
	}

	/// <summary>
	/// This is not a Flags enum, so Option3 is a value of its own and not Option1 combined with
	/// Option2.
	/// </summary>
	public enum FilterUse
	{
		None = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3
	}
}
