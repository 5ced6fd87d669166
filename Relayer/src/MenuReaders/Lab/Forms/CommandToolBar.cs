/*
 * A one-row strip hosts a wrappable toolbar. When the toolbar's buttons wrap to more rows than
 * fit, the strip draws a drop arrow and lifts the toolbar into a ToolBarPopup over its parent so
 * that every row can be seen. Expand moves the toolbar into the popup and Collapse moves it back,
 * with mouse, focus, key and size events deciding when each runs. The moving flag keeps
 * re-parenting from re-entering itself, and ignoreMouseLeave suppresses a collapse while the
 * pointer crosses from strip to popup. Hosted controls that take focus are hooked so that Escape,
 * or leaving them, collapses the popup.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Workbench.Lab;



namespace MenuReaders.Lab.Forms
{
    internal sealed class CommandToolBar : ScrollableControl
    {

        public CommandToolBar()
        {
            // The ImageRegistry is the actual toolbar; this control only sizes it, paints the
            // arrow and swaps its parent.
            toolBar = new ImageRegistry();
            this.Controls.Add(toolBar);
            toolBar.SizeChanged += ToolBar_SizeChanged;
            toolBar.ButtonsVisibleChanged += ToolBar_ButtonsVisibleChanged;
            toolBar.Enter += ToolBar_Enter;
            toolBar.Leave += ToolBar_Leave;
            toolBar.MouseEnter += ToolBar_MouseEnter;
            toolBar.MouseLeave += ToolBar_MouseLeave;
            toolBar.MouseMove += ToolBar_MouseMove;
            // The strip is fixed at one button row plus two pixels; the extra rows are what the
            // popup reveals.
            UpdateHeight();
            // Called directly so the dock padding that reserves room for the drop arrow is set for
            // the initial RightToLeft value.
            this.OnRightToLeftChanged(EventArgs.Empty);
        }

        /// <summary>
        /// While docked with rows taller than one and a half strips, a pointer over the toolbar but
        /// not over any button expands the popup. The pointer's Y is first clamped into the first
        /// row: with 24-pixel buttons, a point at Y=30 is tested at Y=12, so a point right of the
        /// last first-row button finds no button and expands.
        /// </summary>
        private void ToolBar_MouseMove(object sender, MouseEventArgs e)
        {
            // tool bar is docked
            if ((toolBar.Parent == this) && (RowsHeight > this.Height * 3 / 2))
            {
                Point mouse = new Point(e.X, e.Y);
                int buttonSize = toolBar.ButtonSize.Height;
                if ((mouse.Y >= buttonSize))
                {
                    // place coords somewhere at the top of the tool bar
                    mouse.Y = buttonSize / 2;
                }
                bool isDescendant = false;
                ToolBar.ToolBarButtonCollection buttons = toolBar.Buttons;
                for (int i = 0; i < buttons.Count; i++)
                {
                    if ((buttons[i].Rectangle.Contains(mouse)))
                    {
                        isDescendant = true;
                        break;
                    }
                }
                if ((isDescendant == false))
                {
                    Expand();
                }
            }
        }

        /// <summary>
        /// Focus leaving the popped-up toolbar collapses it; leaving it while docked changes
        /// nothing.
        /// </summary>
        private void ToolBar_Leave(object sender, System.EventArgs e)
        {
            if ((toolBar.Parent != this))
            {
                Collapse();
            }
        }

        public ImageRegistry ToolBar
        {
            get
            {
                return toolBar;
            }
        }

        /// <summary>
        /// Lays the strip out again after its buttons were replaced: one row high, hosted controls
        /// placed, the more-rows arrow redrawn.
        /// </summary>
        internal void LayoutToolBar()
        {
            UpdateHeight();
            toolBar.ResizeButtons();
            this.PerformLayout();
            InvalidateDropArrow();
        }

        /// <summary>
        /// Gets the height of all the wrapped rows, down to the lowest button's bottom edge. Mono's
        /// toolbar keeps the height of the strip or popup it fills however many rows it wraps to.
        /// </summary>
        private int RowsHeight
        {
            get
            {
                // The measure starts from the toolbar's own height, so a toolbar with no buttons
                // reports just that height.
                int height = toolBar.Height;
                foreach (ToolBarButton button in toolBar.Buttons)
                {
                    height = Math.Max(height, button.Rectangle.Bottom);
                }
                return height;
            }
        }

        internal void UpdateHeight()
        {
            // With 22-pixel buttons the strip is 24 high, so OnMouseEnter and OnPaint need
            // RowsHeight above 48 and ToolBar_MouseMove needs it above 36.
            this.Height = toolBar.ButtonSize.Height + 2;
        }

        private void ToolBar_Enter(object sender, System.EventArgs e)
        {
            if ((toolBar.Parent != this))
            {
                // Hooks the focused hosted control so Escape or leaving it can close the popup.
                // The DoEvents call runs pending messages before focus is set again; not under
                // Mono, where it would handle a click's button-up before its button-down has
                // finished, leaving the mouse capture with the clicked box.
                Control ctl = HookFocusedControl();
                if ((ctl != null))
                {
                    if (!WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono)
                        Application.DoEvents();
                    ctl.Focus();
                }
            }
        }

        private void ToolBar_MouseEnter(object sender, System.EventArgs e)
        {
            if ((toolBar.Parent != this))
            {
                // Set while the pointer is on the popped-up toolbar, so the strip's OnMouseEnter
                // and OnMouseLeave do nothing until ToolBar_MouseLeave or Collapse clears it.
                ignoreMouseLeave = true;
            }
        }

        private void ToolBar_MouseLeave(object sender, System.EventArgs e)
        {
            // While a hosted control has focus the popup stays open, unless HookFocusedControl
            // found that control to be a drop-down-list combo box.
            if (toolBar.ContainsFocus == false || hasDropDownList)
            {
                if (toolBar.Parent == tempContainer)
                {
                    Rectangle popupBounds = tempContainer.RectangleToScreen(tempContainer.ClientRectangle);
                    // The bottom 4 pixels, which are the popup's padding and border, count as
                    // outside, so a pointer there collapses the popup.
                    popupBounds.Height = (popupBounds.Height - 4);
                    if ((popupBounds.Contains(Cursor.Position) == false))
                    {
                        Collapse();
                    }
                }
            }
            ignoreMouseLeave = false;
        }

        private void ToolBar_ButtonsVisibleChanged(object sender, System.EventArgs e)
        {
            EnsureFocusedVisible();
            InvalidateDropArrow();
        }

        private void Collapse()
        {
            // Does nothing when the toolbar is already docked. Otherwise it hides the popup and
            // re-parents the toolbar back into this strip. Focus moving out of the toolbar while it
            // is re-parented raises Leave and Enter, which must not move it again.
            if ((toolBar.Parent != this) && !moving)
            {
                // Set first so that Collapse or Expand, reached from events raised while the
                // parent changes, return at once.
                moving = true;
                // Layout of the strip and its parent is suspended so that the toolbar is not laid
                // out between its two owners.
                this.Parent.SuspendLayout();
                this.SuspendLayout();
                InvalidateDropArrow();
                if ((tempContainer != null))
                {
                    tempContainer.Visible = false;
                }
                toolBar.Parent = this;
                // Buttons and hosted controls are placed again for the strip's width, which can
                // differ from the popup's.
                toolBar.ResizeButtons();
                this.ResumeLayout();
                this.Parent.ResumeLayout();
                moving = false;
            }
            ignoreMouseLeave = false;
        }

        private void ToolBar_SizeChanged(object sender, System.EventArgs e)
        {
            // While docked, the strip lays itself out again for the new toolbar size.
            if ((toolBar.Parent == this))
            {
                this.PerformLayout();
            }
            InvalidateDropArrow();
            if ((toolBar.Parent != this))
            {
                // In the popup, the popup is sized to the toolbar's width and to the last button's
                // bottom plus 4 padding pixels; for example, a last button ending at 66 gives a
                // popup 70 high.
                if ((tempContainer != null) && toolBar.Buttons.Count != 0)
                {
                    Rectangle rect = toolBar.Buttons[toolBar.Buttons.Count - 1].Rectangle;
                    tempContainer.Size = new Size(toolBar.Width, rect.Bottom + 4);
                }
            }
        }

        /// <summary>
        /// Only the end band of scroll-bar width where the arrow is drawn is repainted: the left
        /// band in right-to-left layout, the right band otherwise.
        /// </summary>
        internal void InvalidateDropArrow()
        {
            int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
            if ((this.RightToLeft == RightToLeft.Yes))
            {
                this.Invalidate(new Rectangle(0, 0, scrollBarWidth, this.Height));
            }
            else
            {
                this.Invalidate(new Rectangle(this.Width - scrollBarWidth, 0, scrollBarWidth, this.Height));
            }
        }

        /// <summary>
        /// The popup is placed at the strip's location in the parent, two pixels taller than the
        /// toolbar. OffsetFromTop tells it to draw its border only below the strip's height.
        /// </summary>
        internal void Expand()
        {
            if (moving)
                return;
            moving = true;
            // Looked up before re-parenting, while the hosted control still has the focus.
            Control focused = FindFocusedControl();
            this.SuspendLayout();
            Rectangle rect = toolBar.Bounds;
            // The toolbar keeps its size but takes the strip's position in the parent, because the
            // popup is a sibling of the strip.
            rect.Location = this.Location;
            if ((tempContainer == null))
            {
                // The popup is created once and reused; Collapse only hides it.
                tempContainer = new ToolBarPopup();
            }
            rect.Size += new Size(0, 2);
            tempContainer.Bounds = rect;
            tempContainer.OffsetFromTop = Height;
            toolBar.Parent = tempContainer;
            toolBar.Bounds = rect;
            toolBar.BringToFront();
            tempContainer.Visible = true;
            // The popup is added to the strip's parent, so Expand needs this strip to have a
            // parent.
            this.Parent.Controls.Add(tempContainer);
            tempContainer.BringToFront();
            this.ResumeLayout();
            moving = false;
            // Re-parenting moved the form's focus off the toolbar: it is given back to the focused
            // box, so that leaving the box collapses the popup.
            if ((focused != null))
            {
                focused.Select();
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            // Entering the strip expands it only when docked, when the rows exceed twice the strip
            // height, and when the pointer has not just come off the popup.
            if ((RowsHeight > 2 * this.Height) && toolBar.Parent == this && (ignoreMouseLeave == false))
            {
                Expand();
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            if ((this.ignoreMouseLeave == false))
            {
                if (toolBar.ContainsFocus == false || hasDropDownList)
                {
                    // Leaving the strip onto the toolbar does nothing; otherwise the same check as
                    // leaving the toolbar runs.
                    if (toolBar.RectangleToScreen(toolBar.ClientRectangle).Contains(Cursor.Position) == false)
                    {
                        this.ToolBar_MouseLeave(this, EventArgs.Empty);
                    }
                    ignoreMouseLeave = false;
                }
            }
            base.OnMouseLeave(e);
        }

        protected override void OnEnter(System.EventArgs e)
        {
            base.OnEnter(e);
            this.EnsureFocusedVisible();
        }

        private void EnsureFocusedVisible()
        {
            Control focused = this.FindFocusedControl();
            if ((focused != null))
            {
                // A focused hosted control outside the one-row client area, for example on a
                // wrapped row, opens the popup and is given the focus again.
                if ((this.ClientRectangle.Contains(focused.Bounds) == false))
                {
                    this.Expand();
                    focused.Focus();
                }
            }
        }

        private Control FindFocusedControl()
        {
            // Only the toolbar's direct children, its hosted controls, are searched; the result is
            // null when none of them has focus.
            foreach (Control ctl in toolBar.Controls)
            {
                if (ctl.Focused)
                {
                    return ctl;
                }
            }
            return null;
        }

        private Control HookFocusedControl()
        {
            Control ctl = FindFocusedControl();
            if ((ctl != null))
            {
                // Handlers are added each time focus enters; FocusedControl_Leave removes them and
                // then hooks whichever control has the focus next.
                ctl.KeyDown += FocusedControl_KeyDown;
                ctl.Leave += FocusedControl_Leave;
                if (WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono)
                    ctl.LostFocus += FocusedControl_LostFocus;
                ComboBox combo = ctl as ComboBox;
                if ((combo != null))
                {
                    // Only a combo box sets the flag here; UnhookControl clears it for other
                    // controls.
                    hasDropDownList = (combo.DropDownStyle == ComboBoxStyle.DropDownList);
                }
            }
            return ctl;
        }

        private void UnhookControl(Control ctl)
        {
            // Cleared before the null check, so the flag is reset even when the call throws
            // ArgumentNullException.
            hasDropDownList = false;
            if ((ctl == null))
                throw new System.ArgumentNullException("ctl");

            ctl.KeyDown -= FocusedControl_KeyDown;
            ctl.Leave -= FocusedControl_Leave;
            // LostFocus is removed on every platform; removing a handler that was never added has
            // no effect.
            ctl.LostFocus -= FocusedControl_LostFocus;
        }

        private void FocusedControl_Leave(object sender, System.EventArgs e)
        {
            UnhookControl(sender as Control);
            HookFocusedControl();
        }

        /// <summary>
        /// Under Mono a click in a document moves the focus off the toolbar without raising Leave.
        /// </summary>
        private void FocusedControl_LostFocus(object sender, System.EventArgs e)
        {
            // The owning form's active control is checked, and a control still inside the toolbar
            // keeps the popup open.
            if (toolBar.Contains(this.FindForm().ActiveControl) == false)
            {
                ToolBar_Leave(sender, e);
            }
        }

        private void FocusedControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Escape in a hosted control only closes the popup; while the toolbar is docked the
            // key passes on unhandled.
            if ((toolBar.Parent != this) && e.KeyCode == Keys.Escape)
            {
                UnhookControl(sender as Control);
                Collapse();
                e.Handled = true;
            }
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // With a 17-pixel scroll bar, s is 8 after integer halving. The arrow is centred 8
            // pixels from the end: a bar 8 wide and 2 high starts 4 above mid-height, and a
            // triangle 8 wide points 4 pixels down from mid-height.
            int scrollBarWidth = SystemInformation.VerticalScrollBarWidth / 2;
            if ((RowsHeight > 2 * this.Height))
            {
                int buttonRight;
                if ((this.RightToLeft == RightToLeft.Yes))
                {
                    buttonRight = scrollBarWidth;
                }
                else
                {
                    buttonRight = this.Width - scrollBarWidth;
                }
                int buttonMidHeight = this.Height / 2;
                e.Graphics.FillRectangle(SystemBrushes.ControlText, buttonRight - scrollBarWidth / 2, buttonMidHeight - scrollBarWidth / 2, scrollBarWidth, scrollBarWidth / 4);
                e.Graphics.FillPolygon(SystemBrushes.ControlText, new Point[] {
                   new Point(buttonRight - scrollBarWidth / 2, buttonMidHeight ),
                   new Point(buttonRight, buttonMidHeight + scrollBarWidth / 2 ),
                   new Point(buttonRight + scrollBarWidth / 2, buttonMidHeight )} );
            }
            base.OnPaint(e);
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            PaintGradientBackground(e);
        }

        internal void PaintGradientBackground(PaintEventArgs e)
        {
            if (!SystemInformation.HighContrast)
            {
                // The gradient runs from the control colour at the top to the window colour at the
                // bottom. It is skipped in high-contrast mode, which leaves the plain base
                // background.
                using (LinearGradientBrush brush = new LinearGradientBrush(new PointF(0f, 0f), new PointF(0f, this.Height), SystemColors.Control, SystemColors.Window))
                {
                    e.Graphics.FillRectangle(brush, 0, 0, this.Width, this.Height);
                }
            }
        }

        protected override void OnRightToLeftChanged(EventArgs e)
        {
            // Dock padding of one scroll-bar width on the arrow side keeps the filled toolbar from
            // covering the arrow.
            if ((this.RightToLeft == RightToLeft.Yes))
            {
                this.DockPadding.Left = SystemInformation.VerticalScrollBarWidth;
                this.DockPadding.Right = 0;
            }
            else
            {
                this.DockPadding.Left = 0;
                this.DockPadding.Right = SystemInformation.VerticalScrollBarWidth;
            }
            base.OnRightToLeftChanged(e);
        }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            // Any resize of the strip first closes an open popup and moves the toolbar back.
            this.Collapse();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// True while a hooked drop-down-list combo box has focus; it lets a mouse leave collapse
        /// the popup even though a hosted control is focused.
        /// </summary>
        private bool hasDropDownList;
        private ImageRegistry toolBar;
        private bool ignoreMouseLeave;
        /// <summary>
        /// Set for the length of Expand and Collapse; both return early when it is already set.
        /// </summary>
        private bool moving;
        private ToolBarPopup tempContainer;
    }
}
