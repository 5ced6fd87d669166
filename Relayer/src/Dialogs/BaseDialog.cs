/*
 * Hosts a prompt label above a content area, with a row of dialog buttons along the bottom, and
 * sizes the form in font units. SetButtons must run before Prompt or ComputeLayout is used,
 * because it creates both the prompt label and the button array. Subclasses dock their own content
 * between these. They call OnApplyLayout, which ComputeLayout backs, to size the window. A system
 * colour change refreshes the character width and the font, then lays the dialog out again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Workbench.Lab;

namespace Dialogs
{
	/// <summary>
	/// Base class for dialogs with a prompt and a row of buttons.
	/// </summary>
	public partial class BaseDialog : Form
	{
		#region Declarations

		/// <summary>
		/// Used by MeasureText for every text measurement and disposed with the form.
		/// </summary>
		Graphics	graphics;
		Button[]	buttons;
		Label		promptLabel;
		/// <summary>
		/// Content size in character columns and text lines, turned into pixels by ComputeLayout.
		/// </summary>
		Size		contentUnits;
		/// <summary>
		/// Average character width in pixels. It serves both as the horizontal unit and as the
		/// margin.
		/// </summary>
		int			baseFontWidth;

		#endregion	// Declarations

		#region Properties

		public int BaseFontWidth
		{
			get
			{
				return baseFontWidth;
			}
		}

		/// <summary>
		/// The content size in characters and lines.
		/// </summary>
		public Size ContentSize
		{
			get
			{
				return contentUnits;
			}
			set
			{
				contentUnits=value;
			}
		}

		public string Prompt
		{
			get
			{
				return promptLabel.Text;
			}
			set
			{
				// Let the label compute its height
				promptLabel.AutoSize=true;
				promptLabel.Text=value;
				int height=promptLabel.Height;
				promptLabel.AutoSize=false;
				// AutoSize is switched on briefly so the label measures its own text height. The
				// height is then fixed with half a line of extra space below.
				promptLabel.Height=height+promptLabel.Font.Height/2;
			}
		}

		#endregion	// Properties

		#region Overrides

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Removal happens in the try so that base.Dispose still runs if it throws.
					AppHost.Components.Remove(this);
					if (graphics!=null)
					{
						graphics.Dispose();
					}
					graphics=null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		protected override void OnSystemColorsChanged(EventArgs e)
		{
			base.OnSystemColorsChanged(e);

			// Taken from the main window so that every dialog uses the same unit after a theme or
			// font change.
			baseFontWidth=AppHost.MainWindow.AverageCharWidth();

			SuspendLayout();
			ResetFont();
			// OnApplyLayout is virtual, so subclasses that override it are re-laid out here as
			// well.
			OnApplyLayout();
			ResumeLayout();
		}

		protected virtual void OnApplyLayout()
		{
			ComputeLayout();
		}

		#endregion	// Overrides

		#region Button Setup

		public void SetYesNoCancelButtons(string prompt)
		{
			SetYesNoCancelButtons(prompt, Strings.GetString("Label.Yes"),
				Strings.GetString("NoText"));
		}

		public void SetYesNoCancelButtons(string prompt, string yesText, string noText)
		{
			Button yesButton=new Button();
			yesButton.DialogResult=DialogResult.Yes;
			yesButton.Text=yesText;

			Button noButton=new Button();
			noButton.DialogResult=DialogResult.No;
			noButton.Text=noText;

			Button cancelButton=new Button();
			cancelButton.DialogResult=DialogResult.Cancel;
			cancelButton.Text=Strings.GetString("Label.Cancel");

			SetButtons(prompt, yesButton, noButton, cancelButton);
			// No AcceptButton is set here, unlike SetOkCancelButtons.
			CancelButton=cancelButton;
		}

		public void SetOkCancelButtons(string prompt)
		{
			SetOkCancelButtons(prompt, Strings.GetString("Label.OK"));
		}

		public void SetOkCancelButtons(string prompt, string okText)
		{
			Button okButton=new Button();
			okButton.DialogResult=DialogResult.OK;
			okButton.Text=okText;

			Button cancelButton=new Button();
			cancelButton.DialogResult=DialogResult.Cancel;
			cancelButton.Text=Strings.GetString("Label.Cancel");

			SetButtons(prompt, okButton, cancelButton);
			AcceptButton=okButton;
			CancelButton=cancelButton;
		}

		/// <summary>
		/// Add the buttons and the prompt label.
		/// </summary>
		public void SetButtons(string prompt, params Button[] buttons)
		{
			// Stores the buttons that ComputeLayout will position. Each call also creates a new
			// prompt label.
			this.buttons=buttons;
			for (int i=0; i<buttons.Length; i++)
			{
				Button button=buttons[i];
				button.FlatStyle=FlatStyle.System;
				// The 9000 base places the buttons after any content controls in the tab order.
				button.TabIndex=9000+i;
				Controls.Add(button);
			}

			promptLabel=new Label();
			promptLabel.Dock=DockStyle.Top;
			promptLabel.FlatStyle=FlatStyle.System;
			promptLabel.Text=prompt;
			promptLabel.TabIndex=0;
			Controls.Add(promptLabel);
			// Sending the label to the back makes it dock first, so it takes the top edge before
			// any Fill-docked content.
			promptLabel.SendToBack();
		}

		#endregion	// Button Setup

		#region Layout

		public Rectangle ComputeLayout()
		{
			return ComputeLayout(Size.Empty);
		}

		/// <summary>
		/// Size the dialog and place the buttons.
		/// </summary>
		/// <param name="contentSize">The size of the content area in pixels,
		/// or an empty size to use <see cref="ContentSize"/>.</param>
		/// <returns>The bounds of the content area.</returns>
		public Rectangle ComputeLayout(Size contentSize)
		{
			if (contentSize.IsEmpty)
			{
				// Example: a content size of 35x9, a width of 7 and a font height of 13 give
				// 245x117 pixels.
				contentSize.Width=contentUnits.Width*baseFontWidth;
				contentSize.Height=contentUnits.Height*Font.Height;
			}

			int margin=baseFontWidth;
			int buttonPadding=margin*5;
			int promptWidth=MeasureText(promptLabel.Text).Width;

			// The widest button decides the width of all buttons
			int buttonWidth=0;
			foreach (Button button in buttons)
			{
				int width=buttonPadding+MeasureText(button.Text).Width;
				if (width>buttonWidth)
				{
					buttonWidth=width;
				}
			}

			int lineHeight=Font.Height;
			// With a font height of 13, this is 13*13/8, or 21 pixels.
			int buttonHeight=lineHeight*13/8;
			// The inner width is the largest of the button row, the content width and the
			// single-line prompt width.
			int innerWidth=Math.Max(buttons.Length*(buttonWidth+margin/2),
				Math.Max(contentSize.Width, promptWidth));

			// Continuing the example: 117+2*21+32 gives a client height of 191.
			Size clientSize=new Size(2*margin+innerWidth,
				contentSize.Height+2*buttonHeight+lineHeight*5/2);
			ClientSize=clientSize;
			DockPadding.Top=lineHeight;
			DockPadding.Left=DockPadding.Right=margin;
			// The bottom padding reserves two button heights, so Fill-docked content stops above
			// the button row.
			DockPadding.Bottom=2*buttonHeight;

			// Place the buttons from the far side
			bool rightToLeft=RightToLeft==RightToLeft.Yes;
			int x=rightToLeft ? margin : clientSize.Width-margin-buttonWidth;
			// With a client height of 191 and buttons 21 high, y is 191-31, or 160.
			int y=clientSize.Height-buttonHeight*3/2;
			int step=(margin/2+buttonWidth)*(rightToLeft ? 1 : -1);
			AnchorStyles anchor=AnchorStyles.Bottom
				| (rightToLeft ? AnchorStyles.Left : AnchorStyles.Right);

			// The last button is placed first, at the far edge, and each step moves toward the
			// near side. Right-to-left layouts therefore mirror the order.
			for (int i=buttons.Length-1; i>=0; i--)
			{
				Button button=buttons[i];
				button.Location=new Point(x, y);
				button.Size=new Size(buttonWidth, buttonHeight);
				button.Anchor=anchor;
				x+=step;
			}

			int lineCount=TextUtil.CountLines(promptLabel.Text);
			promptLabel.Height=lineCount*lineHeight+lineHeight/2;

			// The returned top skips the prompt plus the one-line top padding. It is the area left
			// for subclass content.
			return new Rectangle(margin, promptLabel.Height+lineHeight,
				innerWidth, contentSize.Height);
		}

		protected Size MeasureText(string text)
		{
			return graphics.MeasureString(text, Font).ToSize();
		}

		#endregion	// Layout
	}
}
