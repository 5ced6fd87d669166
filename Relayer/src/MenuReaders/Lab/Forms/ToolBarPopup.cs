/*
 * A panel holds the toolbar while it is expanded. It has 4 pixels of bottom padding and draws a
 * raised border on its left, right and bottom sides from OffsetFromTop down, leaving the part
 * behind the strip unbordered.
 */
using System.Windows.Forms;
using System.Drawing;


namespace MenuReaders.Lab.Forms {
    internal class ToolBarPopup :Panel {
        internal int OffsetFromTop;
        public ToolBarPopup() {
            this.DockPadding.Bottom = 4;
        }
        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);
            ControlPaint.DrawBorder3D(e.Graphics, 0, OffsetFromTop, this.Width, this.Height - OffsetFromTop, Border3DStyle.Raised, Border3DSide.Left | Border3DSide.Right | Border3DSide.Bottom);
        }
    }

}
