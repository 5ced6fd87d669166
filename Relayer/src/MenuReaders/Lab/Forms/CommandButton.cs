/*
 * Builds a toolbar button from a toolbar item description and an optional command, then keeps the
 * button in step with that command. It stays in step by handling the command's checked, enabled,
 * visible, image and caption change events. The constructor makes one of four things: a separator,
 * a transparent label item, a drop-down button with a filled context menu, or a plain button. Only
 * items of kind Button get an image and follow the command's enabled and checked state. Visibility
 * changes are passed on to the parent ImageRegistry through OnButtonsVisibleChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Workbench.Lab;

namespace MenuReaders.Lab.Forms
{
	/// <summary>
	/// A toolbar button bound to a command.
	/// </summary>
	internal partial class CommandButton : ToolBarButton
	{
		/// <summary>
		/// True when the item description supplied non-empty text; the caption is then never
		/// tracked, and CaptionChanged is not subscribed.
		/// </summary>
		private bool fixedText;
		/// <summary>
		/// Copied from IsPrimary; only then is the button's Text set, otherwise the caption reaches
		/// the tooltip alone.
		/// </summary>
		private bool showText;
		/// <summary>
		/// Created only for a text item that has no command or is marked Label; while set, the
		/// button gets no tooltip.
		/// </summary>
		private Label label;
		private ActionItem command;
		private ItemKind kind;

		internal Label Label
		{
			get { return label; }
		}

		public ActionItem Command
		{
			get { return command; }
		}

		internal ItemKind Type
		{
			get { return kind; }
		}

		public new ImageRegistry Parent
		{
			get { return base.Parent as ImageRegistry; }
		}

		/// <summary>
		/// Leaves command null, so nothing is subscribed; the merger uses this for its spacer and
		/// separator buttons.
		/// </summary>
		internal CommandButton()
		{
		}

		public CommandButton(ToolBandItem itemInfo, ActionItem cmd, CommandSet cs)
		{
			command = cmd;
			showText = itemInfo.IsPrimary;
			kind = itemInfo.ItemType;

			if (itemInfo.Text == "-")
			{
				Style = ToolBarButtonStyle.Separator;
			}
			else
			{
				string text = null;
				if (itemInfo.Text != null && itemInfo.Text.Length != 0)
				{
					text = itemInfo.Text;
					fixedText = true;
					// The kind is forced to Label here, so below the button ends with no image and
					// disabled.
					if (cmd == null || kind == ItemKind.Label)
					{
						kind = ItemKind.Label;
						label = new Label();
						label.Text = text;
						label.AutoSize = true;
						label.BackColor = Color.Transparent;
					}
				}
				else if (cmd != null)
				{
					// Every ampersand is dropped, so "&Open" becomes "Open".
					text = cmd.Caption.Replace("&", null);
				}

				if (showText)
					Text = text;
				if (label == null)
					UpdateToolTip(TextUtil.RemoveMnemonic(text));

				if (itemInfo.Menus != null)
				{
					CommandContextMenu menu = new CommandContextMenu();
					CommandMainMenu.FillMenu(cs, menu, itemInfo.Menus, false);
					DropDownMenu = menu;
					Style = ToolBarButtonStyle.DropDownButton;
				}

				if (kind != ItemKind.Button)
				{
					ImageIndex = -1;
					Enabled = false;
				}
				else
				{
					UpdateImage();
				}
			}

			if (command != null)
			{
				Visible = command.Visible;
				// Both conditions are needed, so a label item stays disabled even while its
				// command is enabled.
				Enabled = command.Enabled && kind == ItemKind.Button;
				SubscribeCommand();
			}
		}

		private void OnCommandImageChanged(object sender, EventArgs e)
		{
			if (kind != ItemKind.Button)
				return;

			// An index of -1 clears the button image directly instead of going through
			// UpdateImage.
			if (command.ImageIndex == -1)
			{
				ImageIndex = -1;
				return;
			}
			UpdateImage();
		}

		private void OnCommandVisibleChanged(object sender, EventArgs e)
		{
			Visible = command.Visible;
			if (label != null)
				label.Visible = command.Visible;
			OnButtonChanged(EventArgs.Empty);
		}

		private void OnButtonChanged(EventArgs e)
		{
			if (Parent != null)
				Parent.OnButtonsVisibleChanged(e);
		}

		private void OnCommandCheckedChanged(object sender, EventArgs e)
		{
			if (kind == ItemKind.Button)
				Pushed = command.Checked;
		}

		private void OnCommandEnabledChanged(object sender, EventArgs e)
		{
			if (kind == ItemKind.Button)
				Enabled = command.Enabled;
		}

		private void OnCommandTextChanged(object sender, EventArgs e)
		{
			// Caption changes never reach this point while fixedText is true, because
			// SubscribeCommand skips the handler then.
			if (fixedText)
				return;

			string text = command.Caption.Replace("&", null);
			if (showText)
				Text = text;
			UpdateToolTip(TextUtil.RemoveMnemonic(text));
			// A button not yet on a toolbar has no tooltip control; joining one sets the tip.
			if (command.HostControl != null && Parent != null)
				Parent.ToolTip.SetToolTip(command.HostControl, ToolTipText);
			// Only a button that shows its text reports the change to the parent.
			if (showText)
				OnButtonChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Each call adds another set of handlers to the command; the constructor makes the first
		/// call.
		/// </summary>
		internal void SubscribeCommand()
		{
			if (command == null)
				return;

			command.CheckedChanged += new EventHandler(OnCommandCheckedChanged);
			command.EnabledChanged += new EventHandler(OnCommandEnabledChanged);
			command.VisibleChanged += new EventHandler(OnCommandVisibleChanged);
			command.ImageIndexChanged += new EventHandler(OnCommandImageChanged);
			if (!fixedText)
				command.CaptionChanged += new EventHandler(OnCommandTextChanged);
		}

		/// <summary>
		/// The drop-down menu and the label belong to this button, and nulling them makes a
		/// repeated dispose skip them. The base still disposes if either Dispose throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (DropDownMenu != null)
					{
						DropDownMenu.Dispose();
						DropDownMenu = null;
					}
					if (label != null)
					{
						label.Dispose();
						label = null;
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
