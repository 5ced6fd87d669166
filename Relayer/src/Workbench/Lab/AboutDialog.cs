/*
 * Builds and shows the program's about box: a window sized to an embedded logo that can open
 * modelessly while the host starts up, or later be grown into a modal dialog with a text label and
 * an OK button. The constructor lays out the logo alone. BuildAboutLayout enlarges that same
 * window and blocks in ShowDialog. ShowAboutBox instead shows it without blocking and ties its
 * closing to the host's Ready and ShuttingDown events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MenuReaders.Lab.Forms;

namespace Workbench.Lab
{
    /// <summary>
    /// Represents an about dialog box for a program.
    /// </summary>
    internal class AboutDialog : Form
    {
        /// <summary>
        /// Creates a new about box.
        /// </summary>
        internal AboutDialog()
        {
            // The image is read from the embedded resource found by the namespace of AppHost plus
            // this name.
            Bitmap logo = new Bitmap(typeof(AppHost), "relayer.png");

            SuspendLayout();
            Font = SystemInformation.MenuFont;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;

            PictureBox pictureBox = new PictureBox();
            pictureBox.Image = logo;
            pictureBox.Size = logo.Size;
            pictureBox.Dock = DockStyle.Top;
            Controls.Add(pictureBox);

            // The client area matches the logo exactly, so until BuildAboutLayout runs the window
            // shows nothing but the picture.
            ClientSize = logo.Size;
            CenterToScreen();
            ResumeLayout();
        }

        /// <summary>
        /// Invokes the about box.
        /// </summary>
        /// <param name="title">The box title.</param>
        internal void BuildAboutLayout(string title)
        {
            int fontHeight = Font.Height;

            SuspendLayout();

            // This adds room for the 9-line label plus the button row; with a 16-pixel font that
            // is 192 pixels.
            Height += 12 * fontHeight; // Include space for text

            // Main text
            Label label = new Label();
            label.Height = 9 * fontHeight;
            label.BackColor = SystemColors.Window;
            label.Dock = DockStyle.Top;
            if (Environment.Version.Major == 1 && Environment.Version.Minor == 0)
            {
                label.FlatStyle = FlatStyle.Standard;
            }
            else
            {
                label.FlatStyle = FlatStyle.System;
            }
            label.TextAlign = ContentAlignment.TopCenter;
            label.Text = Environment.NewLine + Application.ProductName +
                        Environment.NewLine + string.Format(AppStrings.GetString("Text.About"),
                        AppHost.Edition, Application.ProductVersion,
                        System.Diagnostics.FileVersionInfo.GetVersionInfo(
                        Application.ExecutablePath).LegalCopyright,
                        Environment.Version, Environment.OSVersion);

            // OK button
            Button buttonOK = new Button();
            buttonOK.FlatStyle = FlatStyle.System;
            buttonOK.Text = Strings.GetString("Label.OK");
            // Width scales with the caption; for a 9-point font and a two-letter caption it is 9 ×
            // (2 + 6) = 72 pixels.
            buttonOK.Width = (int)(Font.SizeInPoints * (buttonOK.Text.Length + 6));
            // The button is 13/8 of a text line high, e.g. 26 pixels for a 16-pixel font.
            buttonOK.Height = fontHeight * 13 / 8;
            buttonOK.Left = (ClientSize.Width / 2) -
                (buttonOK.Width / 2);
            buttonOK.Top = ClientSize.Height -
                (buttonOK.Height * 3 / 2); // 1.5 lines below

            // Setup dialog box.
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // One button serves as both Accept and Cancel button, so Enter and Esc both close the
            // dialog.
            IButtonControl cancelButton = buttonOK;
            CancelButton = cancelButton;
            AcceptButton = cancelButton;
            ControlBox = true;
            MinimizeBox = false;
            MaximizeBox = false;
            Controls.Add(buttonOK);
            Controls.Add(label);
            StartPosition = FormStartPosition.CenterParent;
            Text = title;
            // Both controls dock to the top, so z-order decides their stacking; bringing the label
            // forward docks it after the logo, placing it below.
            label.BringToFront();
            buttonOK.BringToFront();
            ResumeLayout();
            ShowDialog();
        }

        /// <summary>
        /// Shows the about box.
        /// </summary>
        internal static void ShowAboutBox()
        {
            AboutDialog dialog = new AboutDialog();
            dialog.Icon = ShellIconHelper.GetLargeIcon(Application.ExecutablePath);
            AppHost.Ready += dialog.OnAboutClosed;
            AppHost.ShuttingDown += dialog.OnAboutClosed;
            // Show does not block, and DoEvents lets the window paint before the caller continues
            // its work.
            dialog.Show();
            Application.DoEvents();
        }

        internal void OnAboutClosed(object sender, EventArgs e)
        {
            // The static host events let go of the dialog once either fires.
            AppHost.Ready -= OnAboutClosed;
            AppHost.ShuttingDown -= OnAboutClosed;
            // Close is skipped when the dialog is already hidden.
            if (Visible)
            {
                Close();
            }
        }
    }
}
