/*
 * Dialog that picks the plot's point character and its font. A read-only rich text box lists glyph
 * pairs: each glyph is shown at FONT_SIZE and followed by a space in 4-point Arial, and the last
 * pair holds the plot's current character. The selection handlers keep one glyph selected and copy
 * it, with its font name and style, into a preview label. The label's size comes from the size
 * box, and the toolbar toggles its style. Paste adds a user symbol before the last pair, Delete
 * removes one, and closing with OK writes the preview glyph and font, or '\0' when the checkbox is
 * set, back to the plot.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Dialogs;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots
{
    internal class GlyphSelectorForm : BaseDialog
    {
        /// <summary>
        /// Point size of every glyph in the box; the preview label keeps its own size.
        /// </summary>
        const int FONT_SIZE = 24;

        private RichTextBox textBox;
        private Label label;
        private CheckBox dontUseSymbol;
        private ComboBox fontSize;
        private Plot2DBase plot;
        private Button pasteButton;
        private Button extrasButton;
        private ToolBar fontStyles;
        private ImageList imageList;
        private ToolBarButton boldButton;
        private ToolBarButton italicButton;
        private ToolBarButton underlineButton;
        private ToolBarButton strikeoutButton;
        /// <summary>
        /// Set while code moves the selection itself, so TextBox_SelectionChanged does not snap it
        /// onto a glyph in the middle of that move.
        /// </summary>
        private bool lockSelectionChanged = false;

        internal GlyphSelectorForm(Plot2DBase plot)
        {
            this.plot = plot;
            Panel header = new Panel();
            header.Dock = DockStyle.Fill;
 
            dontUseSymbol = new CheckBox();
            dontUseSymbol.Dock = DockStyle.Bottom;
            dontUseSymbol.FlatStyle = FlatStyle.System;
            dontUseSymbol.Text = PlotStrings.GetString("GlyphSelector.DontUseSymbol");
            // Checked exactly when the plot's point character is '\0', the same value OnClosed
            // writes back while the box stays checked.
            dontUseSymbol.Checked = plot.PointCharacter == '\0';
            dontUseSymbol.CheckedChanged += new EventHandler(DontUseSymbol_CheckedChanged);

            fontSize = new ComboBox();
            fontSize.Items.AddRange(new object[] { 6, 7, 8, 9, 10, 11, 12, 13, 14, 16, 18, 20});
            // Starts at the plot font size; only changes made while the box has focus reach the
            // preview.
            fontSize.Text = plot.DrawFont.Size.ToString();
            fontSize.TextChanged += new EventHandler(fontSize_TextChanged);

            Label separator = new Label();
            separator.Dock = DockStyle.Left;
            separator.Width = Font.Height;

            textBox = new RichTextBox();
            textBox.Dock = DockStyle.Left;
            // Keeping HideSelection off leaves the chosen glyph highlighted while focus is on
            // other controls.
            textBox.HideSelection = false;
            textBox.Multiline = true;
            textBox.WordWrap = true;
            textBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            textBox.Cursor = Cursors.Arrow;
            textBox.KeyDown += new KeyEventHandler(textBox_KeyDown);

            label = new Label();
            label.BorderStyle = BorderStyle.Fixed3D;
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            // The label is the preview and starts with the plot's own font and character.
            label.Font = plot.DrawFont;
            label.Text = plot.PointCharacter.ToString();
            label.BackColor = SystemColors.Window;

            pasteButton = new Button();
            pasteButton.Text = PlotStrings.GetString("GlyphSelector.Paste");
            pasteButton.Dock = DockStyle.Bottom;
            pasteButton.FlatStyle = FlatStyle.System;
            pasteButton.Click += new EventHandler(paste_Click);

            extrasButton = new Button();
            extrasButton.Text = PlotStrings.GetString("GlyphSelector.Extras");
            extrasButton.Dock = DockStyle.Bottom;
            extrasButton.FlatStyle = FlatStyle.System;
            extrasButton.Click += new EventHandler(extras_Click);

            imageList = new ImageList();
            imageList.ImageSize = new Size(16, 16);
            imageList.ColorDepth = ColorDepth.Depth4Bit;
            imageList.TransparentColor = Color.Magenta;
            // The strip is cut into 16x16 images, and the buttons' ImageIndex values 0 to 3 are
            // what fontStyles_ButtonClick maps to Bold, Italic, Underline and Strikeout.
            imageList.Images.AddStrip(new Bitmap(typeof(GlyphSelectorForm), "fontstyles.bmp"));

            boldButton = new ToolBarButton();
            boldButton.ImageIndex = 0;
            boldButton.ToolTipText = PlotStrings.GetString("GlyphSelector.Bold");
            boldButton.Style = ToolBarButtonStyle.ToggleButton;
            // Each toggle starts pushed to match the plot font, so the toggles agree with the
            // preview label.
            boldButton.Pushed = plot.DrawFont.Bold;
            
            italicButton = new ToolBarButton();
            italicButton.ImageIndex = 1;
            italicButton.ToolTipText = PlotStrings.GetString("GlyphSelector.Italic");
            italicButton.Style = ToolBarButtonStyle.ToggleButton;
            italicButton.Pushed = plot.DrawFont.Italic;

            underlineButton = new ToolBarButton();
            underlineButton.ImageIndex = 2;
            underlineButton.ToolTipText = PlotStrings.GetString("GlyphSelector.Underline");
            underlineButton.Style = ToolBarButtonStyle.ToggleButton;
            underlineButton.Pushed = plot.DrawFont.Underline;

            strikeoutButton = new ToolBarButton();
            strikeoutButton.ImageIndex = 3;
            strikeoutButton.ToolTipText = PlotStrings.GetString("GlyphSelector.Strike");
            strikeoutButton.Style = ToolBarButtonStyle.ToggleButton;
            strikeoutButton.Pushed = plot.DrawFont.Strikeout;
            
            fontStyles = new ToolBar();
            fontStyles.ImageList = imageList;
            fontStyles.Divider = false;
            fontStyles.Appearance = ToolBarAppearance.Flat;
            fontStyles.Dock = DockStyle.Top;
            fontStyles.AutoSize = true;
            fontStyles.Buttons.AddRange(new ToolBarButton[] { boldButton, italicButton, 
                                            underlineButton, strikeoutButton });
            fontStyles.TabStop = true;
            fontStyles.ButtonClick += new ToolBarButtonClickEventHandler(fontStyles_ButtonClick);

            // Docked controls are laid out from the last added to the first, so the text box and
            // separator claim the left edge first and the Fill label, added first, gets the space
            // left over.
            header.Controls.Add(label);
            header.Controls.Add(pasteButton);
            header.Controls.Add(extrasButton);
            header.Controls.Add(fontStyles);
            // The size box sits inside the toolbar; OnLoad places it to the right of the last
            // button.
            fontStyles.Controls.Add(fontSize);
            header.Controls.Add(dontUseSymbol);
            header.Controls.Add(separator);
            header.Controls.Add(textBox);
            
            Controls.Add(header);

            ContentSize = new Size(40, 14);
            Text = PlotStrings.GetString("GlyphSelector.Title");

            // SetOkCancelButtons and OnApplyLayout add and size controls, so layout is suspended until
            // both are done.
            SuspendLayout();
            
            SetOkCancelButtons(PlotStrings.GetString("GlyphSelector.Prompt"));
            
            OnApplyLayout();
    
            ResumeLayout();
        }

        /// <summary>
        /// Turns the clicked toggle into one FontStyle flag and sets or clears it on the preview
        /// font, keeping the other flags; for example, a Bold preview with Italic pushed becomes
        /// Bold|Italic, and releasing Bold then leaves Italic.
        /// </summary>
        private void fontStyles_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            FontStyle fontStyleToAdd;
            switch(e.Button.ImageIndex)
            {
                case 0:
                    fontStyleToAdd = FontStyle.Bold;
                    break;
                case 1:
                    fontStyleToAdd = FontStyle.Italic;
                    break;
                case 2:
                    fontStyleToAdd = FontStyle.Underline;
                    break;
                case 3:
                    fontStyleToAdd = FontStyle.Strikeout;
                    break;
                default:
                    // Regular is zero, so an unknown button leaves the style unchanged.
                    fontStyleToAdd = FontStyle.Regular;
                    break;
            }
            if(e.Button.Pushed)
            {   
                fontStyleToAdd = label.Font.Style | fontStyleToAdd;
            }
            else
            {
                fontStyleToAdd = label.Font.Style & ~fontStyleToAdd;
            }
            label.Font = new Font(label.Font, fontStyleToAdd);
        }

        /// <summary>
        /// The image list is not a child control, so it is disposed here together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                imageList.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only OK changes the plot; any other result leaves it as it was.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if(DialogResult == DialogResult.OK)
            {
                if(dontUseSymbol.Checked)
                {
                    plot.PointCharacter = '\0';
                }
                else
                {
                    // The plot takes the preview's first character and its whole font, including
                    // the last valid size typed in the size box.
                    plot.PointCharacter = label.Text[0];
                    plot.DrawFont = label.Font;
                }
            }
        }

        /// <summary>
        /// Opens the character map program from the system directory through the host.
        /// </summary>
        private void extras_Click(object sender, EventArgs e)
        {
            AppHost.OpenFileExternally(Path.Combine(Environment.SystemDirectory, "charmap.exe"));	
        }


        /// <summary>
        /// Inserts the clipboard contents in front of the last pair, keeps only the first pasted
        /// character, gives it the FONT_SIZE pair layout, stores it as a user symbol and shows it
        /// in the preview.
        /// </summary>
        private void paste_Click(object sender, EventArgs e)
        {
            // Start of the last pair; with 20 characters, the current glyph is at 18 and its
            // separator at 19.
            int oldLimiterPos = textBox.TextLength - 2;
            // The box is writable only for this edit and is locked again at the end, while the
            // lock flag stops the selection handler from moving the caret in between.
            textBox.ReadOnly = false;
            lockSelectionChanged = true;
            textBox.Select(oldLimiterPos, 0);
            textBox.Paste();
            int newLimiterPos = textBox.SelectionStart;
            // For example, with the old position at 18, pasting "ab" leaves the caret at 20, so
            // the one character at 19 is removed.
            if(newLimiterPos > oldLimiterPos + 1) // remove o que foi adicionado após o primeiro caractere colado
            {
                textBox.Select(oldLimiterPos + 1, newLimiterPos - oldLimiterPos - 1);
                textBox.SelectedText = String.Empty;
            }
            if (newLimiterPos > oldLimiterPos) // um colado, selecione e interprete!
            {
                textBox.Select(oldLimiterPos, 1);
                string fontName = textBox.SelectionFont.Name;
                // The symbol is stored with the font name and style the pasted text brought along,
                // before the box font is changed to FONT_SIZE.
                PlotSettings.UserSettings.AddSymbol(fontName, textBox.SelectionFont.Style, textBox.SelectedText[0]);
                Font font = new Font(fontName, FONT_SIZE, textBox.SelectionFont.Style);
                {
                    textBox.SelectionFont = font;
                }
                textBox.Select(oldLimiterPos + 1, 0);
                Font arialFont = new Font("Arial", 4);
                {
                    textBox.SelectionFont = arialFont;
                }
                // This separator keeps the two-characters-per-symbol layout that the Delete
                // handling divides by.
                textBox.SelectedText = " ";
                textBox.Select(oldLimiterPos, 1);
                label.Text = textBox.SelectedText;
                // The preview keeps its current size and takes the pasted glyph's font name and
                // style.
                label.Font = new Font(
                    textBox.SelectionFont.Name, 
                    label.Font.Size, 
                    textBox.SelectionFont.Style); 

            }
            
            textBox.ReadOnly = true;
            lockSelectionChanged = false;
        }

        /// <summary>
        /// Runs before the box's own handling of the key, so these adjustments shape where the
        /// default caret move lands.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Left collapses the selection, so the default move starts from the start of the
            // glyph.
            if (e.KeyCode == Keys.Left && textBox.SelectionStart > 0)
            {
                lockSelectionChanged = true;
                textBox.SelectionLength = 0;
                lockSelectionChanged = false;
            }
            // Right advances the start by one first, so together with the key's own move the caret
            // passes over the glyph's separator.
            if (e.KeyCode == Keys.Right && textBox.SelectionStart < (textBox.TextLength - 1))
            {
                lockSelectionChanged = true;
                textBox.SelectionStart = textBox.SelectionStart + 1;
                lockSelectionChanged = false;
            }
            if(e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
            {
                // Each pair is two characters, so SelectionStart/2 is the pair index, and
                // subtracting the default symbol count gives the user symbol index; with 10
                // default symbols, caret 24 gives 12 - 10 = 2.
                int itemIndex =  
                    textBox.SelectionStart/2 - PlotSettings.DefaultSettings.Symbols.Length;

                // Negative or too large indexes are ignored, so only entries of the user symbol
                // list are removed.
                if(itemIndex >= 0 && itemIndex < PlotSettings.UserSettings.Symbols.Length)
                {
                    textBox.ReadOnly = false;
                    PlotSettings.UserSettings.RemoveSymbolAt(itemIndex);
                    lockSelectionChanged = true;
                    // Selecting two characters removes the glyph together with its separator, and
                    // the handler then snaps onto a glyph and refreshes the preview.
                    textBox.SelectionLength = 2;
                    lockSelectionChanged = false;
                    textBox.SelectedText = String.Empty;
                    textBox.ReadOnly = true;
                    TextBox_SelectionChanged(sender, e);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Builds the pair layout: each symbol in its own font at FONT_SIZE, followed by a
            // space in a 4-point font as separator. The fonts given to the box are not disposed:
            // Mono's RichTextBox keeps and uses the font object itself.
            foreach(Symbol s in PlotSettings.GetSymbols())
            {
                textBox.Select(textBox.TextLength, 0);
                Font font = new Font(s.Font, FONT_SIZE, s.FontStyle);
                {
                    textBox.SelectionFont = font;
                }
                textBox.SelectedText = s.CharCode.ToString();
                textBox.Select(textBox.TextLength, 0);
                Font arialFont = new Font("Arial", 4);
                {
                    textBox.SelectionFont = arialFont;
                }
                textBox.SelectedText = " ";
            }
            // The plot's current character is appended last, in the plot's font name and style at
            // FONT_SIZE, with its own separator.
            textBox.Select(textBox.TextLength, 0);
            Font plotFont = new Font(plot.DrawFont.Name, FONT_SIZE, plot.DrawFont.Style);
            {
                textBox.SelectionFont = plotFont;
            }
            textBox.SelectedText = plot.PointCharacter.ToString();
            textBox.Select(textBox.TextLength, 0);
            Font separatorFont = new Font("Arial", 4);
            {
                textBox.SelectionFont = separatorFont;
            }
            textBox.SelectedText = " ";
            // Selects that last glyph, which sits two characters from the end.
            textBox.Select(textBox.TextLength - 2, 1);
            // The handler is attached only after the box is filled, so the inserts above do not
            // run it.
            textBox.SelectionChanged += new EventHandler(TextBox_SelectionChanged);

            textBox.ReadOnly = true;
            textBox.BackColor = SystemColors.Window;
            
            // The size box starts where the last toolbar button ends and fills the rest of the
            // toolbar width.
            fontSize.Location = new Point(fontStyles.Buttons[fontStyles.Buttons.Count - 1].Rectangle.Right, 0); 
            fontSize.Width = fontStyles.Width - fontSize.Left;
            // Applies the initial checkbox state to control visibility.
            DontUseSymbol_CheckedChanged (this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the selection on a single glyph and mirrors that glyph in the preview.
        /// </summary>
        private void TextBox_SelectionChanged(object sender, EventArgs e)
        {        
            // A caret at the very end is moved back by one, so nothing past the last separator
            // stays selected.
            if(lockSelectionChanged == false && textBox.SelectionStart == textBox.TextLength)
            {
               textBox.SelectionStart--;
            }
            // Only unlocked changes while the box has focus are snapped, turning the selection
            // into one character at its start.
            if(textBox.Focused && textBox.SelectionLength != 1 && 
                textBox.SelectionStart < textBox.TextLength && !lockSelectionChanged) 
            {
                textBox.Select(textBox.SelectionStart, 1);
                if(textBox.SelectedText == " ") // um espaço indica um fim de string
                {
                    lockSelectionChanged = true;
                    // Moving the start back keeps the length of one, so the glyph before the
                    // separator becomes the selection, and the lock stops this change from being
                    // snapped again.
                    textBox.SelectionStart--;
                    lockSelectionChanged = false;
                }
                label.Text = textBox.SelectedText;
                // The preview keeps its own size, so the size box setting survives picking another
                // glyph.
                label.Font = new Font(
                    textBox.SelectionFont.Name, 
                    label.Font.Size, 
                    textBox.SelectionFont.Style); 
            }
        }

        /// <summary>
        /// Hides every glyph-picking control while the no-symbol box is checked.
        /// </summary>
        private void DontUseSymbol_CheckedChanged(object sender, EventArgs e)
        {
            bool visible = !dontUseSymbol.Checked;
            label.Visible = visible;
            fontStyles.Visible = visible;
            fontSize.Visible = visible;
            extrasButton.Visible = visible;
            pasteButton.Visible = visible;
            textBox.Visible = visible;
            // When the controls are shown and TextChecks.IsDigit accepts the preview text, the
            // box's first glyph is put in the preview instead.
            if(visible && TextChecks.IsDigit(label.Text))
            {
                textBox.Select(0, 1);
                label.Text = textBox.SelectedText;
                label.Font = new Font(
                    textBox.SelectionFont.Name, 
                    label.Font.Size, 
                    textBox.SelectionFont.Style); 
            }
        }

        private void fontSize_TextChanged(object sender, EventArgs e)
        {
            // Only user typing updates the preview; partly typed text that is not a number is
            // ignored, so the preview font keeps the last valid size, which a picked glyph takes.
            if(fontSize.Focused)
            {
                try
                {
                    label.Font = new Font(label.Font.Name, 
                        Convert.ToSingle(fontSize.Text), label.Font.Style);
                }
                catch(FormatException)
                { }
            }
        }

        /// <summary>
        /// The text box takes two thirds of its parent's width (200 of 300 pixels, for example) and
        /// the checkbox one and a half text lines, before ComputeLayout runs.
        /// </summary>
        protected override void OnApplyLayout()
        {
            textBox.Width = textBox.Parent.ClientSize.Width * 2 / 3;
            dontUseSymbol.Height = Font.Height * 3 / 2;
            ComputeLayout();
        }
    }
}
