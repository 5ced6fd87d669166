/*
 * Re-docks a group of sibling controls to one edge of their shared parent. The first control's
 * current dock (None when it is hidden) decides whether anything happens at all. When the move
 * switches between a horizontal and a vertical edge, each non-splitter control keeps its share of
 * the parent's client area. Layout on the parent is suspended around the whole change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace DocumentEditing {
    using Workbench.Lab;
    using MenuReaders.Lab.Forms;
    using Workbench.Lab.ToolPanes;
    sealed class DockLayoutHelper {
        private DockLayoutHelper() {
        }
        /// <summary>
        /// controls must hold at least one element, because controls[0] is read before the argument
        /// check. The parent of controls[0] supplies the client size used for every control.
        /// </summary>
        internal static void DockControls(DockStyle layout,params Control[] controls) {
            DockStyle l=controls[0].Dock;
            if(!controls[0].Visible) {
                l=DockStyle.None;
            }
            if(layout==DockStyle.Fill || layout==DockStyle.None) {
                throw new ArgumentException("DockStyle.Top, DockStyle.Left, DockStyle.Right, or DockStyle.Bottom are the only accepted values.");
            }
            if(layout!=l) {
                // True only when the first control sits on an edge and the target is neither that
                // edge nor its opposite, so the axis changes. Top to Bottom keeps sizes as they
                // are, and a hidden or Fill/None-docked first control never rescales.
                bool action=l==DockStyle.Top && layout!=DockStyle.Bottom
                    || l==DockStyle.Bottom && layout!=DockStyle.Top
                    || l==DockStyle.Left && layout!=DockStyle.Right
                    || l==DockStyle.Right && layout!=DockStyle.Left;
                Control container=controls[0].Parent;
                container.SuspendLayout();
                for(int i=controls.Length-1;i>=0;i--) {
                    Control ctl=controls[i];
                    bool ratio=action && !(ctl is Splitter);
                    Size sz=container.ClientSize;
                    int pct=1000;
                    // The size is kept in thousandths of the client extent. With an 800x600
                    // client, a Top pane 150 high gives pct 250 and becomes a Left pane 200 wide.
                    if(ratio) {
                        switch(ctl.Dock) {
                        case DockStyle.Top:
                        case DockStyle.Bottom:
                            pct=ctl.Height*1000/sz.Height;
                            break;
                        default:
                            pct=ctl.Width*1000/sz.Width;
                            break;
                        }
                    }
                    ctl.Dock=layout;
                    if(ratio) {
                        switch(layout) {
                        case DockStyle.Top:
                        case DockStyle.Bottom:
                            ctl.Height=sz.Height*pct/1000;
                            break;
                        default:
                            ctl.Width=sz.Width*pct/1000;
                            break;
                        }
                    }
                    ctl.Visible=true;
                    // Walking backwards and sending each control to back leaves controls[0] at the
                    // back of the z-order. WinForms docks that control first, so it ends up
                    // against the chosen edge.
                    ctl.SendToBack();
                }
                container.ResumeLayout();
            }
        }
    }
}
