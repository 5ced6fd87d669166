namespace MenuReaders.Lab.Forms
{
	internal partial class CommandButton
	{
		/// <summary>
		/// Shows the text as the button tooltip.
		/// </summary>
		internal void UpdateToolTip(string text)
		{
			ToolTipText = text;
		}

		/// <summary>
		/// Takes the command's image from the shared list, offset by the image start of the
		/// command's set; a button without command or image shows none.
		/// </summary>
		internal void UpdateImage()
		{
			if (command != null && command.ImageIndex >= 0 && command.Group != null)
				ImageIndex = command.ImageIndex + command.Group.imageOffset;
			else
				ImageIndex = -1;
		}
	}
}
