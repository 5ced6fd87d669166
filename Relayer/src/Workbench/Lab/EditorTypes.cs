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
		ReadOnly = 1,
		NoActivate = 2,
		IsCopy = 4,
		PathLocked = 8,
		// A read-only document is locked for saving; a copy can only be saved under a new name.
		EditorLocked = ReadOnly,
		SaveAsOnly = IsCopy
	}

	public enum DocumentLayout
	{
		Tabbed = 0,
		Windowed = 1
	}

	/// <summary>
	/// This is not a Flags enum, so All is a value of its own and not FileOpen combined with
	/// OpenWith.
	/// </summary>
	public enum FilterUse
	{
		None = 0,
		FileOpen = 1,
		OpenWith = 2,
		All = 3
	}
}
