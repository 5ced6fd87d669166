/*
 * A flat, wrapping ToolBar whose buttons are CommandButtons. A click activates the button's
 * command, and a drop-down refreshes its native menu. Hosted controls, either a drop-down
 * command's HostControl or a label item's label, are parented onto the toolbar and their button is
 * widened to the control's width. All instances draw from one shared ImageList that command
 * handlers add bitmap strips to. Two static CommandSet events toggle a hidden flag around command
 * dispatch, and ResizeButtons sets the same flag while it works, so that resizes raised in between
 * skip layout. Inside a CommandToolBar it paints that strip's gradient behind its buttons.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;


namespace MenuReaders.Lab.Forms  {
    internal partial class ImageRegistry : ToolBar {
        public ImageRegistry() {
            mToolTip = new ToolTip();
            Appearance = ToolBarAppearance.Flat;
            Divider = false;
            Dock = DockStyle.Fill;
            DropDownArrows = true;
            ShowToolTips = true;
            TextAlign = ToolBarTextAlign.Right;
            Wrappable = true;
            ContextMenu = new ContextMenu();
            // Mono would give a clicked toolbar the keyboard focus, away from the document the
            // command acts on.
            if (WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono) {
                SetStyle(ControlStyles.Selectable, false);
            }
            // Every toolbar uses the one shared list, so an image index means the same image in
            // each of them.
            ImageList = ImageRegistry.SharedImageList;
            // These are static events, so every instance stays referenced by CommandSet until the
            // handlers are removed.
            CommandSet.CommandDispatching += CommandSet_CommandDispatching;
            CommandSet.GlobalCommandDispatched += CommandSet_GlobalCommandDispatched;
        }
        #region Events

        internal event EventHandler ButtonsVisibleChanged {
            add {
                mBtnsVisChngd += value;
            }
            remove {
                mBtnsVisChngd -= value;
            }
        }
        #endregion

        #region Internal Members

        internal static ImageList SharedImageList {
            get {
                // Created on first use by CreateSharedImages and kept in the static field from
                // then on.
                if (sharedImages == null) {
                    sharedImages = CreateSharedImages();
                }
                return sharedImages;
            }
        }

        internal static int AddImageStrip(Bitmap bmp) {
            // A copy of the strip is added: Mono's list drops the transparent colour of bitmaps
            // decoded from a file, and shows those pixels white.
            int index = ImageRegistry.SharedImageList.Images.AddStrip(new Bitmap(bmp));
            Application.DoEvents();
            return index;
        }


        /// <summary>
        /// After a global dispatch, the hidden flag is cleared and the toolbar is laid out again.
        /// </summary>
        private void CommandSet_GlobalCommandDispatched(object sender, CommandEventArgs e) {
            this.ButtonsVisible = false;
        }

        /// <summary>
        /// Dispatching a command sets the hidden flag, so resizes skip button layout until it is
        /// cleared.
        /// </summary>
        private void CommandSet_CommandDispatching(object sender, CommandEventArgs e) {
            this.ButtonsVisible = true;
        }

        /// <summary>
        /// The static event handlers are removed here; until then the CommandSet events keep the
        /// toolbar referenced.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    mToolTip.Dispose();
                    CommandSet.CommandDispatching -= CommandSet_CommandDispatching;
                    CommandSet.GlobalCommandDispatched -= CommandSet_GlobalCommandDispatched;
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        protected override void OnButtonDropDown(ToolBarButtonClickEventArgs e) {
            base.OnButtonDropDown(e);
            // The drop-down menu is brought up to date just before it shows.
            CommandMenuItem.UpdateNativeMenu(e.Button.DropDownMenu, true);
        }

        protected override void OnButtonClick(ToolBarButtonClickEventArgs e) {
            // Buttons that are not CommandButtons, or that have no command, get only the base
            // click handling.
            CommandButton btn = e.Button as CommandButton;
            if ((btn != null && btn.Command != null)) {
                btn.Command.Activate();
            }
            base.OnButtonClick(e);
        }

        protected override void OnSizeChanged(EventArgs e) {
            // Mono's toolbar sets its own height when resized, and the filled parent sets it back,
            // which resizes it again without end; a size change within that one is left alone.
            if (mResizing) {
                return;
            }
            // While the flag is set, or when there are no buttons, a resize leaves button layout
            // alone.
            if (!mHidden && base.Buttons != null && base.Buttons.Count != 0) {
                ResizeButtons();
            }
            mResizing = WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono;
            try {
                base.OnSizeChanged(e);
                // Mono's toolbar wraps its buttons anew on a resize but does not repaint them.
                if (mResizing) {
                    Invalidate();
                }
            } finally {
                // Cleared in finally, so an exception in the base handler does not leave later
                // resizes ignored.
                mResizing = false;
            }
        }

        /// <summary>
        /// Lays out the parent and the buttons, then raises ButtonsVisibleChanged if the flag is
        /// clear; ResizeButtons leaves it false on completion.
        /// </summary>
        internal void OnButtonsVisibleChanged(EventArgs e) {
            Parent.PerformLayout();
            this.ResizeButtons();
            if (!mHidden && mBtnsVisChngd != null) {
                mBtnsVisChngd(this, e);
            }
        }

        internal bool ButtonsVisible {
            set {
                // The flag is set to the value given, and only false triggers a layout.
                // CommandSet_CommandDispatching sets true, which blocks later resizes until the flag
                // is cleared again.
                mHidden = value;
                if (!value) {
                    if (Parent != null) {
                        Parent.PerformLayout();
                    }
                    this.ResizeButtons();
                }
            }
        }

        /// <summary>
        /// The flag is true during the work, so OnSizeChanged raised by moving controls or wrapping
        /// buttons skips a nested resize; it ends false whatever it was before.
        /// </summary>
        internal void ResizeButtons() {
            mHidden = true;
            ResizeChildControlsImpl();
            ResizeButtonsImpl();
            mHidden = false;
        }

        private static void PositionControl(Control ctl, ToolBarButton tbb) {
            Rectangle rect = tbb.Rectangle;
            ctl.Left = rect.Left;
            // The control is left-aligned with its button and centred vertically: a 24-high button
            // with a 21-high control gives top plus 2, and a control taller than its button sits
            // at the button's top.
            ctl.Top = rect.Top + Math.Max((rect.Height - ctl.Height + 1) / 2, 0);
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);
            if ((Host != null)) {
                // Painted only when parented in a CommandToolBar; inside the popup the plain
                // background remains.
                Host.PaintGradientBackground(e);
            }
        }

        protected override void OnParentChanged(EventArgs e) {
            base.OnParentChanged(e);
            // Moving between strip and popup changes the wrapping width, so buttons and hosted
            // controls are placed again.
            ResizeButtons();
        }

        internal ToolTip ToolTip {
            get {
                return mToolTip;
            }
        }

        internal CommandToolBar Host {
            get {
                return (Parent as CommandToolBar);
            }
        }

        /// <summary>
        /// i counts every button in order, null entries included, so that it stays equal to the
        /// native toolbar's button index.
        /// </summary>
        internal void ResizeChildControlsImpl() {
            Workbench.Lab.NativeMethods.TBBUTTONINFO tbbi;
            tbbi = new Workbench.Lab.NativeMethods.TBBUTTONINFO();
            tbbi.cbSize = Marshal.SizeOf(tbbi);
            tbbi.dwMask = -2147483584;
            int i = 0;
            foreach (CommandButton btn in Buttons) {
                if (btn != null) {
                    ActionItem cmd = btn.Command;
                    Control ctl = null;
                    // Drop-down commands host their command's control and label items host their
                    // own label; other buttons get no control.
                    if ((cmd != null && btn.Type == ItemKind.DropDown)) {
                        ctl = cmd.HostControl;
                    } else if (btn.Type == ItemKind.Label) {
                        ctl = btn.Label;
                    }
                    if (ctl != null) {
                        // Parent, enabled state and tooltip are set only when a control first
                        // joins this toolbar; visibility and width are updated on every pass.
                        if (ctl.Parent != this) {
                            ctl.Parent = this;
                            if (cmd != null) {
                                if (btn.Type == ItemKind.DropDown) {
                                    ctl.Enabled = cmd.Enabled;
                                }
                                mToolTip.SetToolTip(ctl, Workbench.Lab.TextUtil.ToolTipFromCaption(btn.ToolTipText));
                            }
                        }
                        if (cmd != null) {
                            ctl.Visible = cmd.Visible;
                        } else {
                            ctl.Visible = true;
                        }
                        // The button takes the control's width so that the control covers it.
                        tbbi.cx = ((short)(ctl.Width));
                        if (Workbench.Lab.NativeMethods.SendMessage(Handle, TB_SETBUTTONINFO, i, ref tbbi) == IntPtr.Zero) {
                            // Without a native toolbar (Mono) a button is as wide as its text.
                            ReserveWidth(btn, ctl.Width);
                        }
                    }
                }
                i = (i + 1);
            }
        }
        #endregion

        #region Fields
        private const int TB_SETBUTTONINFO = 1090;
        private ToolTip mToolTip;
        /// <summary>
        /// True while buttons must not be resized; it is set by ResizeButtons during its work and
        /// by ButtonsVisible.
        /// </summary>
        private bool mHidden;
        private bool mResizing;
        private EventHandler mBtnsVisChngd;
        /// <summary>
        /// Backs SharedImageList, which creates it lazily.
        /// </summary>
        internal static ImageList sharedImages;
        #endregion
    }

}
