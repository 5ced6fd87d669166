/*
 * Draws a dotted frame with grab handles around a target control and keeps both controls' bounds
 * in step. When the target moves or resizes, the frame wraps it with a margin of HandleSize pixels
 * on every side; when the frame is resized, the target is set to the frame's inside. A flag stops
 * these two updates from setting off each other. Neither update runs for a docked target.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;


namespace MenuReaders.Lab.Forms {
	public class ControlResizer : FocusableControl {
		/// <summary>
		/// Set while either bounds update runs, so the SetBounds call inside it does not start the
		/// opposite update again.
		/// </summary>
		private bool updatingBounds;
		private bool sizingHorizontal;
		private bool sizingVertical;

		private Control target;
		private int handleSize = 6;

		private Rectangle dragFrame;
		private Point dragStart;
		/// <summary>
		/// One static marker control is shared by every instance; it is only added to a control
		/// while it is being scrolled into view.
		/// </summary>
		private static Control scrollMarker = new Control();

		public ControlResizer() {
			this.SetStyle(ControlStyles.ResizeRedraw, true);
		}

		[DefaultValue(null)]
		public Control TargetControl {
			get {
				return this.target;
			}
			// Unhooks the old target before hooking the new one, so a replaced target no longer
			// drives the frame.
			set {
				EventHandler boundsHandler = new EventHandler(this.OnTargetBoundsChanged);
				if(this.target != null) {
					this.target.SizeChanged -= boundsHandler;
					this.target.LocationChanged -= boundsHandler;
				}
				this.target = value;
				if(this.target != null) {
					this.target.SizeChanged += boundsHandler;
					this.target.LocationChanged += boundsHandler;
				}
				this.UpdateOwnBounds();
			}
		}

		/// <summary>
		/// On release of a left-button resize, draws the reversible frame again, which erases it,
		/// and takes its size.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			if(e.Button == MouseButtons.Left) {
				if(this.sizingVertical || this.sizingHorizontal) {
					ControlPaint.DrawReversibleFrame(this.dragFrame, Color.Transparent, FrameStyle.Thick);
					base.Size = this.dragFrame.Size;
					// Scrolls the parent until the new bottom-right corner shows, by briefly
					// adding a 1x1 marker at that corner.
					ScrollableControl scrollParent = base.Parent as ScrollableControl;
					if(scrollParent != null) {
						scrollMarker.SetBounds(base.Width, base.Height, 1, 1);
						base.Controls.Add(scrollMarker);
						scrollParent.ScrollControlIntoView(scrollMarker);
						base.Controls.Remove(scrollMarker);
					}
				}
				this.sizingVertical = this.sizingHorizontal = false;
			}
		}

		[DefaultValue(6)]
		public int HandleSize {
			get {
				return this.handleSize;
			}
			set {
				// Zero is accepted; a negative size throws.
				if(value >= 0) {
					this.handleSize = value;
					this.Invalidate();
				}
				else {
					throw new ArgumentOutOfRangeException(string.Empty);
				}
			}
		}

		/// <summary>
		/// Paints a dotted border HandleSize wide on each side, blanks five squares on the top and
		/// left, and draws grab handles only at the right middle, bottom middle and bottom right.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Color borderColor = SystemColors.ControlDark;
			int gripSize = this.handleSize;
			ButtonBorderStyle borderStyle = ButtonBorderStyle.Dotted;
			ControlPaint.DrawBorder(e.Graphics, base.ClientRectangle, borderColor, gripSize, borderStyle, borderColor, gripSize, borderStyle, borderColor, gripSize, borderStyle, borderColor, gripSize, borderStyle);
			e.Graphics.FillRectangle(SystemBrushes.Control, 0, 0, gripSize, gripSize);
			// The middle squares use integer halves: a 62-pixel-high frame with 6-pixel handles
			// puts the left-middle square at y 28.
			e.Graphics.FillRectangle(SystemBrushes.Control, 0, (base.Height - gripSize) / 2, gripSize, gripSize);
			e.Graphics.FillRectangle(SystemBrushes.Control, 0, base.Height - gripSize, gripSize, gripSize);
			e.Graphics.FillRectangle(SystemBrushes.Control, (base.Width - gripSize) / 2, 0, gripSize, gripSize);
			e.Graphics.FillRectangle(SystemBrushes.Control, base.Width - gripSize, 0, gripSize, gripSize);
			ControlPaint.DrawGrabHandle(e.Graphics, new Rectangle(base.Width - gripSize, (base.Height - gripSize) / 2, gripSize, gripSize), true, true);
			ControlPaint.DrawGrabHandle(e.Graphics, new Rectangle((base.Width - gripSize) / 2, base.Height - gripSize, gripSize, gripSize), true, true);
			ControlPaint.DrawGrabHandle(e.Graphics, new Rectangle(base.Width - gripSize, base.Height - gripSize, gripSize, gripSize), true, true);
		}

		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if(!this.updatingBounds) {
				this.UpdateTargetBounds();
			}
		}

		/// <summary>
		/// Sets the target to the frame's inside: a frame at (4,14) of 112x62 with 6-pixel handles
		/// gives the target (10,20) at 100x50.
		/// </summary>
		private void UpdateTargetBounds() {
			this.updatingBounds = true;
			if(this.target != null && this.target.Dock == DockStyle.None) {
				this.target.SetBounds(base.Left + this.handleSize, base.Top + this.handleSize, base.Width - this.handleSize - this.handleSize, base.Height - this.handleSize - this.handleSize);
			}
			this.updatingBounds = false;
		}

		/// <summary>
		/// The inverse of UpdateTargetBounds: a target at (10,20) of 100x50 gives a frame at (4,14)
		/// of 112x62.
		/// </summary>
		private void UpdateOwnBounds() {
			this.updatingBounds = true;
			if(this.target != null && this.target.Dock == DockStyle.None) {
				base.SetBounds(this.target.Left - this.handleSize, this.target.Top - this.handleSize, this.target.Width + this.handleSize + this.handleSize, this.target.Height + this.handleSize + this.handleSize);
				// The frame is brought forward first and then the target, so the target ends up in
				// front of the frame while both stay above their siblings.
				base.BringToFront();
				this.target.BringToFront();
			}
			this.updatingBounds = false;
		}

		private void OnTargetBoundsChanged(object sender, EventArgs e) {
			this.UpdateOwnBounds();
		}

		private bool IsLocked() {
			return false;
		}

		private bool IsTargetMissing() {
			return this.target == null;
		}

		private bool IsTargetUnset() {
			return this.target == null;
		}


	}
}
