using System;

namespace MenuReaders.Lab.Forms
{
	public interface EditFeedback
	{
		event EventHandler SelectionChanged;
		SelectionStatus SelectionStatus
		{
			get;
		}
	}

	public delegate void FormEventHandler(object sender, CommandEventArgs e);

	/// <summary>
	/// Each member is a distinct bit, so states combine: Option1 | Option3 is 5, and None means no
	/// bit is set.
	/// </summary>
	[Flags]
	public enum SelectionStatus
	{
		None = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 4,
		Option4 = 8,
		Option5 = 16,
		Option6 = 32,
		Option7 = 64
	}

	public enum ItemKind
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2
	}

	public enum ToolBarSide
	{
		Option0 = 0,
		Option1 = 1
	}
}
