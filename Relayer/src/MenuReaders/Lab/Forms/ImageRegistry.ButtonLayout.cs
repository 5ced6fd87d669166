using System.Drawing;
using System.Windows.Forms;

namespace MenuReaders.Lab.Forms {
    internal partial class ImageRegistry {
        /// <summary>
        /// Creates the process-wide list of 16x16 button images on first use. Magenta pixels of the
        /// image strips are transparent.
        /// </summary>
        private static ImageList CreateSharedImages() {
            ImageList list = new ImageList();
            list.ColorDepth = ColorDepth.Depth32Bit;
            list.ImageSize = new Size(16, 16);
            list.TransparentColor = Color.Magenta;
            // With its handle made, the list copies each strip as it is added, so the caller may
            // dispose the strip bitmap right away.
            System.IntPtr handle = list.Handle;
            return list;
        }

        /// <summary>
        /// Gives a button a filler text about as wide as the control laid over it, for toolbars
        /// whose button width cannot be set natively. The control hides the text.
        /// </summary>
        private void ReserveWidth(CommandButton btn, int width) {
            string fill = "";
            while (TextRenderer.MeasureText(fill, Font).Width + 22 < width) {
                fill += "x";
            }
            if (btn.Text != fill) {
                btn.Text = fill;
            }
        }

        /// <summary>
        /// Places every hosted control (drop-down control or label) over the button that reserves
        /// room for it.
        /// </summary>
        internal void ResizeButtonsImpl() {
            foreach (CommandButton btn in Buttons) {
                if (btn == null) {
                    continue;
                }
                Control ctl = null;
                if (btn.Command != null && btn.Type == ItemKind.DropDown) {
                    ctl = btn.Command.HostControl;
                } else if (btn.Type == ItemKind.Label) {
                    ctl = btn.Label;
                }
                if (ctl != null && ctl.Parent == this) {
                    PositionControl(ctl, btn);
                }
            }
        }
    }
}
