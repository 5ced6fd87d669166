// Stub: a small DockPanelSuite 3.1.1 theme for the Relayer main window (own code; the
// DockPanelSuite theme packages are not served). It takes DockPanelSuite's built-in default
// factories and replaces the auto-hide strip with one that takes no space while no window is
// auto-hidden (under Mono the default strip, which relies on a window region, covers the whole
// DockPanel and hides the side-docked windows), and paints a plain pane caption and tab strip
// (the default ones paint nothing).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Workbench.Lab.Docking
{
	/// <summary>
	/// The dock theme of the main window.
	/// </summary>
	public class RelayerDockTheme : ThemeBase
	{
		public RelayerDockTheme()
		{
			// A new DockPanel carries the built-in default theme; its factories are reused.
			using (DockPanel template = new DockPanel())
			{
				DockPanelExtender d = template.Theme.Extender;
				Extender.DockPaneFactory = d.DockPaneFactory;
				Extender.DockPaneSplitterControlFactory = d.DockPaneSplitterControlFactory;
				Extender.WindowSplitterControlFactory = d.WindowSplitterControlFactory;
				Extender.FloatWindowFactory = d.FloatWindowFactory;
				Extender.DockWindowFactory = d.DockWindowFactory;
				Extender.DockPaneCaptionFactory = d.DockPaneCaptionFactory;
				Extender.DockPaneStripFactory = d.DockPaneStripFactory;
				Extender.AutoHideWindowFactory = d.AutoHideWindowFactory;
				Extender.PaneIndicatorFactory = d.PaneIndicatorFactory;
				Extender.PanelIndicatorFactory = d.PanelIndicatorFactory;
				Extender.DockOutlineFactory = d.DockOutlineFactory;
				Extender.DockIndicatorFactory = d.DockIndicatorFactory;
			}
			Extender.AutoHideStripFactory = new EmptyAutoHideStripFactory();
			Extender.DockPaneCaptionFactory = new PlainFactory();
			Extender.DockPaneStripFactory = new PlainFactory();
		}

		private class PlainFactory : DockPanelExtender.IDockPaneCaptionFactory, DockPanelExtender.IDockPaneStripFactory
		{
			public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
			{
				return new PlainCaption(pane);
			}

			public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
			{
				return new PlainStrip(pane);
			}
		}

		/// <summary>
		/// A caption bar with the pane's text and a close box at the right.
		/// </summary>
		private class PlainCaption : DockPaneCaptionBase
		{
			public PlainCaption(DockPane pane) : base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
			}

			protected override int MeasureHeight()
			{
				return Font.Height + 4;
			}

			Rectangle CloseBox
			{
				get { return new Rectangle(Width - Height, 0, Height, Height); }
			}

			protected override void OnRefreshChanges()
			{
				Invalidate();
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				bool active = DockPane.IsActivated;
				e.Graphics.FillRectangle(active ? SystemBrushes.ActiveCaption : SystemBrushes.Control, ClientRectangle);
				Color text = active ? SystemColors.ActiveCaptionText : SystemColors.ControlText;
				Rectangle r = new Rectangle(2, 0, Width - Height - 2, Height);
				TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, r, text,
					TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
				TextRenderer.DrawText(e.Graphics, "x", Font, CloseBox, text,
					TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				if (e.Button == MouseButtons.Left && CloseBox.Contains(e.Location) && DockPane.ActiveContent != null
					&& DockPane.ActiveContent.DockHandler.CloseButton)
				{
					DockPane.CloseActiveContent();
					return;
				}
				base.OnMouseUp(e);
			}
		}

		/// <summary>
		/// A row of tabs, one per content of the pane, the active one highlighted.
		/// </summary>
		private class PlainStrip : DockPaneStripBase
		{
			public PlainStrip(DockPane pane) : base(pane)
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
			}

			protected override int MeasureHeight()
			{
				return Font.Height + 6;
			}

			protected override void OnRefreshChanges()
			{
				Invalidate();
			}

			protected override Rectangle GetTabBounds(Tab tab)
			{
				int x = 2;
				for (int i = 0; i < Tabs.Count; i++)
				{
					int width = TextRenderer.MeasureText(Tabs[i].Content.DockHandler.TabText ?? string.Empty, Font).Width + 12;
					if (Tabs[i] == tab)
						return new Rectangle(x, 1, width, Height - 1);
					x += width;
				}
				return Rectangle.Empty;
			}

			protected override int HitTest(Point point)
			{
				for (int i = 0; i < Tabs.Count; i++)
					if (GetTabBounds(Tabs[i]).Contains(point))
						return i;
				return -1;
			}

			protected override void EnsureTabVisible(IDockContent content)
			{
			}

			public override GraphicsPath GetOutline(int index)
			{
				GraphicsPath path = new GraphicsPath();
				path.AddRectangle(RectangleToScreen(GetTabBounds(Tabs[index])));
				return path;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				e.Graphics.FillRectangle(SystemBrushes.Control, ClientRectangle);
				for (int i = 0; i < Tabs.Count; i++)
				{
					Rectangle r = GetTabBounds(Tabs[i]);
					bool active = Tabs[i].Content == DockPane.ActiveContent;
					e.Graphics.FillRectangle(active ? SystemBrushes.Window : SystemBrushes.Control, r);
					e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
					TextRenderer.DrawText(e.Graphics, Tabs[i].Content.DockHandler.TabText, Font, r, SystemColors.ControlText,
						TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine);
				}
			}
		}

		private class EmptyAutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
		{
			public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
			{
				return new EmptyAutoHideStrip(panel);
			}
		}

		/// <summary>
		/// An auto-hide strip without tabs. While no window is auto-hidden (and always where
		/// window regions are not supported) it has no size, so it covers nothing.
		/// </summary>
		private class EmptyAutoHideStrip : AutoHideStripBase
		{
			static readonly bool regions = Environment.OSVersion.Platform == PlatformID.Win32NT;

			public EmptyAutoHideStrip(DockPanel panel) : base(panel)
			{
			}

			bool IsEmpty
			{
				get
				{
					return !regions || PanesTop.Count + PanesBottom.Count + PanesLeft.Count + PanesRight.Count == 0;
				}
			}

			protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
			{
				if (IsEmpty)
				{
					width = 0;
					height = 0;
				}
				base.SetBoundsCore(x, y, width, height, specified);
			}

			protected override int MeasureHeight()
			{
				return regions ? Font.Height + 6 : 0;
			}

			protected override Rectangle GetTabBounds(Tab tab)
			{
				return Rectangle.Empty;
			}

			protected override IDockContent HitTest(Point point)
			{
				return null;
			}
		}
	}
}
