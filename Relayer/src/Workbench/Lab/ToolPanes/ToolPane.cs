/*
 * Backs a dockable tool pane with a ToolWindow that is created lazily and created again after it
 * closes. EnsureLoaded creates the window, lets derived classes add a stub and hooks its events.
 * It then builds the controls, applies layout and merges the requested command sets into a context
 * menu and an optional toolbar. Dock-state, focus, visibility, closing and paint events of the
 * window are forwarded to virtual hooks and public events. The pane also remembers its last docked
 * edge so it can toggle between docked and auto-hide, and it holds a selection and a context list,
 * raising events when they change.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace Workbench.Lab.ToolPanes {
    using MenuReaders.Lab.Forms;
    using WeifenLuo.WinFormsUI.Docking;
    /// <summary>
    /// Provides the visual props needed to make an explorer bar object.
    /// </summary>
    public class ToolPane : System.ComponentModel.Component,EditFeedback {
        /// <summary>
        /// Names stored by InitCommandSets and handed to RequestCommandSets when the dock site is
        /// initialized.
        /// </summary>
        string commandSets;
        /// <summary>
        /// Created only when the merger has toolbars and ExcludeToolBand is false; otherwise it
        /// stays null.
        /// </summary>
        internal CommandToolBar commandToolBar;
        /// <summary>
        /// Always a plain docked edge state, never an auto-hide one. SetDockState falls back to it
        /// when the current state cannot be mapped directly.
        /// </summary>
        DockState lastDockState=DockState.DockRight;
        MenuToolBarMerger menuMerger;
        /// <summary>
        /// Null until EnsureLoaded runs, and null again after the window closes or is disposed.
        /// Visible and EnsureLoaded use this to detect an unloaded pane.
        /// </summary>
        ToolWindow dockForm;
        /// <summary>
        /// The last visibility seen, so OnVisibleChanged runs only on a real change.
        /// </summary>
        bool visible;
        /// <summary>
        /// Holds null, a single object, or an array of two or more items, as normalized by
        /// SetSelection.
        /// </summary>
        object selection;
        /// <summary>
        /// Stores null rather than an empty list, as normalized by DefineContext.
        /// </summary>
        IList contextObjects;
        private System.EventHandler focusChanged;
        private System.EventHandler selectionChanged;
        private System.EventHandler contextChanged;
        private System.EventHandler viewsUpdated;
        private System.EventHandler selectionActivated;
        private System.EventHandler activated;
        private System.EventHandler closed;
        public event EventHandler FocusChanged {
            add {
                focusChanged+=value;
            }
            remove {
                focusChanged-=value;
            }
        }
        public event EventHandler SelectionChanged {
            add {
                selectionChanged+=value;
            }
            remove {
                selectionChanged-=value;
            }
        }
        public event EventHandler ContextChanged {
            add {
                contextChanged+=value;
            }
            remove {
                contextChanged-=value;
            }
        }
        public event EventHandler ViewsUpdated {
            add {
                viewsUpdated+=value;
            }
            remove {
                viewsUpdated-=value;
            }
        }
        public event EventHandler SelectionActivated {
            add {
                selectionActivated+=value;
            }
            remove {
                selectionActivated-=value;
            }
        }
        /// <summary>
        /// Starts as Hidden and then follows every state the window reports.
        /// </summary>
        DockState prevState=DockState.Hidden;
        /// <summary>
        /// Read when the window is initialized and when its events are hooked, so a change only
        /// affects windows set up afterwards.
        /// </summary>
        bool drawFrame=true;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ToolPane() {
            // The pane is registered with the host's components only when an application host
            // exists.
            if(AppHost.Instance!=null) {
                AppHost.Components.Add(this);
            }
        }
        protected override void Dispose(bool disposing) {
            try {
                // The context menu is reached through the window, so it is touched only while the
                // window exists and is not disposed. Base disposal runs even if this step throws.
                if(disposing && dockForm!=null && !dockForm.IsDisposed) {
                    if(ContextMenu!=null) {
                        ContextMenu.Dispose();
                        ContextMenu=null;
                    }
                }
            } finally {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Must run before InitializeDockSite, which uses dockForm. The stub hook runs before any
        /// window events are attached.
        /// </summary>
        internal void CreateDockSite() {
            dockForm=new ToolWindow(this);
            OnCreateStub(dockForm);
            HookDockSite(true);
        }
        protected virtual void OnCreateStub(DockContent dockSite) {
        }
        internal void InitializeDockSite() {
            dockForm.SuspendLayout();
            // One-pixel padding on the left, right and bottom leaves room for the frame drawn in
            // OnDockSitePaint; the top padding stays at zero.
            if(drawFrame) {
                dockForm.DockPadding.All=1;
                dockForm.DockPadding.Top=0;
            }
            OnCreateControls(dockForm);
            OnDockStateChanged(EventArgs.Empty);
            ApplyLayout();
            // Runs after the pane's controls exist, so the toolbar, added with SendToBack, docks
            // ahead of them at the top edge.
            RequestCommandSets(commandSets);
            dockForm.ResumeLayout();
        }
        void OnDockSiteSystemColorsChanged(object sender,EventArgs e) {
            dockForm.ResetFont();
            ApplyLayout();
        }
        private void OnDockSiteDockStateChanged(object sender,EventArgs e) {
            DockState state=dockForm.DockState;
            int n=(int)state;
            // Plain docked states are remembered as they are. An auto-hide state is stored as its
            // docked counterpart by adding five, since DockState places each auto-hide value five
            // below the matching docked value. The window is then shown.
            if(n>=(int)DockState.DockTop && n<=(int)DockState.DockRight) {
                lastDockState=state;
            } else if(n>=(int)DockState.DockTopAutoHide && n<=(int)DockState.DockRightAutoHide) {
                lastDockState=state+5;
                dockForm.Show();
            }
            prevState=state;
            AmbientProperties ap=null;
            // Only a floating window takes its font from the AmbientProperties service. A docked
            // window, or a missing service, gets the default font back.
            if(state==DockState.Float) {
                ap=AppHost.Components.Services.GetService(typeof(AmbientProperties)) as AmbientProperties;
            }
            if(ap!=null) {
                dockForm.Font=ap.Font;
            } else {
                dockForm.ResetFont();
            }
            OnDockStateChanged(e);
            // The main window is told only after the derived hook has run.
            AppHost.MainWindow.OnPaneDockStateChanged(this,e);
        }
        protected virtual void OnCreateControls(DockContent dockSite) {
        }
        protected virtual void OnDockStateChanged(EventArgs e) {
        }
        protected virtual void OnFocusChanged(EventArgs e) {
            if(focusChanged!=null) {
                focusChanged(this,e);
            }
        }
        protected virtual void OnSelectionChanged(EventArgs e) {
            if(selectionChanged!=null) {
                selectionChanged(this,e);
            }
        }
        protected virtual void OnSelectionActivated(EventArgs e) {
            if(selectionActivated!=null) {
                selectionActivated(this,e);
            }
        }
        /// <summary>
        /// Gets the last dock state reported by the dock site.
        /// </summary>
        protected internal DockState PrevState {
            get {
                return prevState;
            }
        }
        /// <summary>
        /// Builds the window on first use, and again after a close has cleared dockForm; otherwise
        /// it does nothing.
        /// </summary>
        protected internal void EnsureLoaded() {
            if(dockForm==null) {
                CreateDockSite();
                InitializeDockSite();
            }
        }
        /// <summary>
        /// Shows the tool with a minimum of disturbance to the keyboard focus.
        /// </summary>
        public void Show() {
            EnsureLoaded();
            dockForm.ShowDocked();
        }
        public void ShowAndActivate() {
            // Visible is false when no window exists, so this also loads a closed pane before
            // activating it.
            if(!Visible) Show();
            dockForm.Activate();
        }
        /// <summary>
        /// Closes the tool.
        /// </summary>
        /// <seealso cref="PrevState"/>
        public void CloseDockSite() {
            // Needs a loaded window. The Closed or Disposed handler then unhooks it and clears
            // dockForm.
            dockForm.Close();
        }
        /// <summary>
        /// Switches the tool to its auto-hide dock state.
        /// </summary>
        public void AutoHide() {
            SetDockState(true);
        }
        public void Dock() {
            SetDockState(false);
        }
        /// <summary>
        /// Maps between docked and auto-hide states using the five-step DockState spacing. For
        /// auto-hide, a current docked state such as DockLeft becomes DockLeftAutoHide, and any
        /// other state, such as Float, falls back to the auto-hide form of lastDockState. For
        /// docking, an auto-hide state becomes its docked form, and any other state uses
        /// lastDockState.
        /// </summary>
        void SetDockState(bool autoHide) {
            int bias=autoHide ? -5 : 5;
            int bias1=autoHide ? -5: 0;
            DockState state=dockForm.VisibleState;
            int n=(int)state+bias1;
            if(n>=(int)DockState.DockTopAutoHide && n<=(int)DockState.DockRightAutoHide) {
                state=state+bias;
            } else {
                state=lastDockState+bias1;
            }
            // An MDI child window is shown again in the main window's dock panel; otherwise its
            // visible state is set directly.
            if(dockForm.IsMdiChild) {
                dockForm.ShowInDockPanel(AppHost.MainWindow.DockPanel,state);
            } else {
                dockForm.VisibleState=state;
            }
        }
        /// <summary>
        /// If this property is false then no automatic painting of 3D frame or font settings
        /// is supported.
        /// </summary>
        /// <seealso cref="ApplyLayout"/>
        [DefaultValue(true)]
        public bool DrawFrame {
            get {
                return drawFrame;
            }
            set {
                drawFrame=value;
            }
        }
        /// <summary>
        /// Derived classes override this method to perform visual adjustments because of a name style change.
        /// </summary>
        protected virtual void ApplyLayout() {
        }
        /// <summary>
        /// Derived classes override this method to react upon data changes or simulate
        /// it in case of self-induced changes.
        /// </summary>
        public virtual void Refresh() {
        }
        /// <summary>
        /// Replaces the window with a new one that carries the same settings and child controls.
        /// Events are unhooked first so that closing the old window does not run OnDockSiteClosed,
        /// which would raise Closed and clear dockForm.
        /// </summary>
        internal ToolWindow RecreateDockSite() {
            HookDockSite(false);
            ToolWindow dockSite=new ToolWindow(this);
            dockSite.SuspendLayout();
            dockSite.AllowEndUserDocking=dockForm.AllowEndUserDocking;
            dockSite.AutoHidePortion=dockForm.AutoHidePortion;
            dockSite.CloseButton=dockForm.CloseButton;
            dockSite.ContextMenu=dockForm.ContextMenu;
            dockSite.DockAreas=dockForm.DockAreas;
            dockSite.DockPadding.Top=dockForm.DockPadding.Top;
            dockSite.DockPadding.Left=dockForm.DockPadding.Left;
            dockSite.DockPadding.Right=dockForm.DockPadding.Right;
            dockSite.DockPadding.Bottom=dockForm.DockPadding.Bottom;
            dockSite.DockPanel=dockForm.DockPanel;
            dockSite.HideOnClose=dockForm.HideOnClose;
            dockSite.Icon=dockForm.Icon;
            dockSite.ShowHint=dockForm.ShowHint;
            dockSite.TabPageContextMenu=dockForm.TabPageContextMenu;
            dockSite.TabText=dockForm.TabText;
            dockSite.Text=dockForm.Text;
            dockSite.ToolTipText=dockForm.ToolTipText;
            dockSite.CreateControl();
            dockSite.ResumeLayout();
            // The controls are copied to an array first, because adding a control to the new
            // window removes it from the old collection.
            Control[] srcControls=new Control[dockForm.Controls.Count];
            dockForm.Controls.CopyTo(srcControls,0);
            dockSite.Controls.AddRange(srcControls);
            dockForm.Controls.Clear();
            dockForm.CloseForm();
            // The new window becomes dockForm before hooking, so HookDockSite attaches to it and
            // not to the old one.
            dockForm=dockSite;
            HookDockSite(true);
            return dockForm;
        }
        /// <summary>
        /// Attaches or detaches the same set of handlers, and includes the Paint handler only when
        /// drawFrame is true. Disposed is routed to the close handler too, so a window disposed
        /// without closing still clears dockForm.
        /// </summary>
        void HookDockSite(bool add) {
            if(dockForm!=null) {
                if(add) {
                    dockForm.DockStateChanged+=OnDockSiteDockStateChanged;
                    dockForm.SystemColorsChanged+=OnDockSiteSystemColorsChanged;
                    dockForm.VisibleChanged+=OnDockSiteVisibleChanged;
                    dockForm.Closing+=OnDockSiteClosing;
                    dockForm.Closed+=OnDockSiteClosed;
                    dockForm.Disposed+=OnDockSiteClosed;
                    dockForm.Enter+=OnDockSiteEnter;
                    if(drawFrame) {
                        dockForm.Paint+=OnDockSitePaint;
                    }
                } else {
                    dockForm.DockStateChanged-=OnDockSiteDockStateChanged;
                    dockForm.SystemColorsChanged-=OnDockSiteSystemColorsChanged;
                    dockForm.VisibleChanged-=OnDockSiteVisibleChanged;
                    dockForm.Closing-=OnDockSiteClosing;
                    dockForm.Closed-=OnDockSiteClosed;
                    dockForm.Disposed-=OnDockSiteClosed;
                    dockForm.Enter-=OnDockSiteEnter;
                    if(drawFrame) {
                        dockForm.Paint-=OnDockSitePaint;
                    }
                }
            }
        }
        void OnDockSiteEnter(object sender,EventArgs e) {
            OnFocusChanged(e);
        }
        void OnDockSitePaint(object sender,System.Windows.Forms.PaintEventArgs e) {
            // Width-1 and Height-1 are used because a pen-drawn rectangle covers one pixel more
            // than its size; a 200-wide window gets its right edge at x=199.
            e.Graphics.DrawRectangle(SystemPens.ControlDark,0,0,dockForm.Width-1,dockForm.Height-1);
        }
        public event System.EventHandler Activated {
            add {
                activated+=value;
            }
            remove {
                activated-=value;
            }
        }
        /// <summary>
        /// Lets code in the assembly raise Activated through the overridable OnActivated.
        /// </summary>
        internal void RaiseActivated() {
            OnActivated(EventArgs.Empty);
        }
        protected virtual void OnActivated(EventArgs e) {
            if(activated!=null) {
                activated(this,e);
            }
        }
        private void OnDockSiteClosed(object sender,EventArgs e) {
            // Closed and Disposed both reach this handler, and the null check means Closed is
            // raised once per window. Subscribers run before dockForm is cleared, so they can
            // still reach DockSite.
            if(dockForm!=null) {
                OnClosed(e);
                HookDockSite(false);
                dockForm=null;
            }
        }
        protected virtual void OnClosing(System.ComponentModel.CancelEventArgs e) {
        }
        void OnDockSiteClosing(object sender,CancelEventArgs e) {
            OnClosing(e);
        }
        private void OnDockSiteVisibleChanged(object sender,EventArgs e) {
            bool nowVisible=dockForm.Visible;
            if(nowVisible!=visible) {
                visible=nowVisible;
                OnVisibleChanged(e);
            }
        }
        protected virtual void OnVisibleChanged(EventArgs e) {
        }
        /// <summary>
        /// Gets the forms visible property.
        /// </summary>
        public bool Visible {
            get {
                // A pane whose window was never built, or has closed, reports false.
                if(dockForm==null) {
                    return false;
                } else {
                    return dockForm.Visible;
                }
            }
        }
        public event EventHandler Closed {
            add {
                closed+=value;
            }
            remove {
                closed-=value;
            }
        }
        protected virtual void OnClosed(EventArgs e) {
            if(closed!=null) {
                closed(this,e);
            }
        }
        public string CommandSets {
            get {
                return commandSets;
            }
        }
        internal virtual MenuToolBarMerger CommandUI {
            get {
                return menuMerger;
            }
        }
        protected void InitCommandSets(string names) {
            commandSets=names;
        }
        /// <summary>
        /// Avoids incorporation in IDE tools menu.
        /// </summary>
        protected internal virtual bool ExcludeToolBand {
            get {
                return false;
            }
        }
        /// <summary>
        /// Needs the window, because the ContextMenu property reads and writes its menu. With a
        /// merger, the old menu is disposed and replaced by a merged CommandContextMenu. Without a
        /// merger, an empty ContextMenu is set.
        /// </summary>
        protected virtual void RequestCommandSets(string names) {
            commandSets=names;
            menuMerger=MenuToolBarMerger.GetMerger(names);
            if(menuMerger!=null) {
                if(ContextMenu!=null) ContextMenu.Dispose();
                CommandContextMenu menu=new CommandContextMenu();
                menuMerger.MergeContextMenu(menu);
                ContextMenu=menu;
                if(!ExcludeToolBand && menuMerger.HasToolBars) {
                    commandToolBar=new CommandToolBar();
                    commandToolBar.SuspendLayout();
                    MenuToolBarMerger.UpdateToolBar(this);
                    // Docked at the top and sent to back so it docks ahead of the pane's other
                    // controls, keeping it on the top edge.
                    commandToolBar.Dock=DockStyle.Top;
                    dockForm.Controls.Add(commandToolBar);
                    commandToolBar.SendToBack();
                    commandToolBar.ResumeLayout();
                }
            } else {
                ContextMenu=new ContextMenu();
            }
        }
        /// <summary>
        /// Delegates to the window's menu, so it requires a loaded dock site.
        /// </summary>
        protected virtual ContextMenu ContextMenu {
            get {
                return dockForm.ContextMenu;
            }
            set {
                dockForm.ContextMenu=value;
            }
        }
        public ToolWindow DockSite {
            get {
                return dockForm;
            }
        }
        /// <summary>
        /// Gets the dock site as a control; null once it is closed, so the registry can tell a
        /// pane that must be created again.
        /// </summary>
        public Control GetToolControl() {
            return dockForm;
        }
        public ToolWindow GetDockSite() {
            return dockForm;
        }
        public virtual EditFeedback EditFeedbackProvider {
            get {
                return this;
            }
        }
        public virtual SelectionStatus SelectionStatus {
            get {
                return SelectionStatus.Empty;
            }
        }
        public virtual ToolPane ContextFeedbackProvider {
            get {
                return this;
            }
        }
        public object Selection {
            get {
                return selection;
            }
        }
        public void SetSelection(object value) {
            // A one-element array is unwrapped to its item, and an empty array becomes null.
            // Longer arrays are kept as they are.
            Array items=value as Array;
            if(items!=null) {
                if(items.Length==1) {
                    value=items.GetValue(0);
                }
                else if(items.Length==0) {
                    value=null;
                }
            }
            // This is a reference comparison. Selecting [x] when x is already selected raises no
            // SelectionChanged, but ViewsUpdated is still sent on every call.
            if(selection!=value) {
                selection=value;
                OnSelectionChanged(EventArgs.Empty);
            }
            SendUpdateViews();
        }
        /// <summary>
        /// Gets the objects for which this tool pane defines program context.
        /// </summary>
        protected internal IList SelectableObjects {
            get {
                return contextObjects;
            }
        }
        protected void DefineContext(IList selectableObjects) {
            contextObjects=selectableObjects;
            // An empty list is stored as null. ContextChanged is raised in every case, even when
            // nothing changed.
            if(selectableObjects==null || selectableObjects.Count==0) {
                contextObjects=null;
            }
            OnContextChanged(EventArgs.Empty);
        }
        protected virtual void OnContextChanged(EventArgs e) {
            if(contextChanged!=null) {
                contextChanged(this,e);
            }
        }
        protected void SendUpdateViews() {
            OnUpdateViews(EventArgs.Empty);
        }
        protected void OnUpdateViews(EventArgs e) {
            if(viewsUpdated!=null) {
                viewsUpdated(this,e);
            }
        }
        public virtual void OnPropertyValueChanged() {
        }
    }
}
