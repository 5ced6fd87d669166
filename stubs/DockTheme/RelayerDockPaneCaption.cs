// Stub: the caption bar of docked tool windows for the Relayer dock theme (own code; the
// DockPanelSuite theme packages, which draw captions, are not served and the built-in default
// caption has no height). It shows the window title and a close button; double-clicking it
// floats the window or docks it back, dragging it starts DockPanelSuite's docking drag.
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Workbench.Lab.Docking
{
	internal class RelayerDockPaneCaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
	{
		public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
		{
			return new RelayerDockPaneCaption(pane);
		}
	}

	internal class RelayerDockPaneCaption : DockPaneCaptionBase
	{
		public RelayerDockPaneCaption(DockPane pane) : base(pane)
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
		}

		protected override int MeasureHeight()
		{
			return Font.Height + 6;
		}

		/// <summary>Gets the close button, a square at the right end.</summary>
		Rectangle CloseBounds
		{
			get { int s = Height - 4; return new Rectangle(Width - s - 2, 2, s, s); }
		}

		bool Active
		{
			get { return DockPane.IsActivated; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Color back = Active ? SystemColors.ActiveCaption : SystemColors.Control;
			Color fore = Active ? SystemColors.ActiveCaptionText : SystemColors.ControlText;
			using (Brush b = new SolidBrush(back))
				e.Graphics.FillRectangle(b, ClientRectangle);
			Rectangle text = new Rectangle(3, 0, CloseBounds.Left - 5, Height);
			TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, text, fore,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
			Rectangle c = CloseBounds;
			using (Pen p = new Pen(fore, 1.5f))
			{
				e.Graphics.DrawLine(p, c.Left + 3, c.Top + 3, c.Right - 4, c.Bottom - 4);
				e.Graphics.DrawLine(p, c.Left + 3, c.Bottom - 4, c.Right - 4, c.Top + 3);
			}
			if (DockPane.DockState != DockState.Float)
				e.Graphics.DrawLine(SystemPens.ControlDark, 0, Height - 1, Width, Height - 1);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The close button is not a drag handle.
			if (!CloseBounds.Contains(e.Location))
				base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left && CloseBounds.Contains(e.Location) && DockPane.ActiveContent != null)
				DockPane.CloseActiveContent();
		}

		protected override void OnRefreshChanges()
		{
			Invalidate();
		}
	}
}
