/*
 * Editing-state contracts: an event raised when the selection changes together with its
 * SelectionStatus, plus flag and alias enums for menu items and toolbar sides.
 */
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
	/// The base values are powers of two and combine with |, so CanCopy | CanPaste is 8 | 16 = 24;
	/// aliases such as Empty and NotChanged equal None.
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
		Option7 = 64,
		Empty = None,
		NotChanged = None,
		EditUndo = Option1,
		EditRedo = Option2,
		EditCut = Option3,
		EditCopy = Option4,
		EditPaste = Option5,
		SelectionMade = Option6,
		FileCopy = Option7,
		CanCut = EditCut,
		CanCopy = EditCopy,
		CanPaste = EditPaste,
		CanDelete = 128,
		SingleFile = 256,
		CellSelection = 512,
		ItemSelection = 1024
	}

	public enum ItemKind
	{
		Standard = 0,
		Control = 1,
		Label = 2,
		Button = Standard,
		DropDown = Control
	}

	public enum ToolBarSide
	{
		Normal = 0,
		Opposite = 1,
		Left = Normal,
		Right = Opposite
	}
}
