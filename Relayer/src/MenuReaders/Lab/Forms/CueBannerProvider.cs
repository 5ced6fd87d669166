/*
 * An extender provider shows a grey hint in text boxes and combo boxes that are empty or unedited
 * while they lack focus, keeping one ObjectExtender per control in a hashtable. The hint is
 * written into the control's own Text, so each extender tracks whether the text is the user's
 * (modified) or the hint, and GetUserText returns an empty string instead of the hint. Entering
 * the control selects the hint so the first key or click clears it, and leaving an empty or
 * unedited control puts the hint back.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using Workbench.Lab;


namespace MenuReaders.Lab.Forms {
    public class CueBannerProvider : IExtenderProvider {
        /// <summary>
        /// Only TextBox and ComboBox, including their subclasses, are accepted; SetCueBanner
        /// ignores other controls.
        /// </summary>
        public bool CanExtend(object extendee) {
            TextBox textBox = extendee as TextBox;
            ComboBox comboBox = extendee as ComboBox;
            return ((textBox != null) || (comboBox != null));
        }

        public string GetCueBanner(Control control) {
            // The Hashtable indexer returns null for an unknown key, so a control without an
            // extender gives null.
            ObjectExtender oe = oExtenders[control] as ObjectExtender;
            if (oe == null) {
                return null;
            }
            return oe.label;
        }

        public void SetCueBanner(Control control, string caption) {
            if (this.CanExtend(control)) {
                ObjectExtender oe = oExtenders[control] as ObjectExtender;
                if (oe == null) {
                    // The first call creates the extender, which hooks the control's events
                    // itself.
                    ObjectExtender newOe = new ObjectExtender(control, caption);
                    oExtenders[control] = newOe;
                } else {
                    // A hint on show in an unfocused control is replaced by the new one.
                    bool shown = !control.Focused && control.Text == oe.label;
                    // Later calls only change the label; the control's event hooks stay as they
                    // were.
                    oe.label = caption;
                    if (shown) {
                        oe.Control_Leave(control, EventArgs.Empty);
                    }
                }
            }
        }

        public string GetUserText(Control control) {
            ObjectExtender oe = oExtenders[control] as ObjectExtender;
            if (oe == null) {
                return null;
            }
            // Returns null for a control without an extender, an empty string while the hint
            // shows, and otherwise the control's text.
            return oe.GetText(control);
        }
        private Hashtable oExtenders = new Hashtable();


        private class ObjectExtender {

            internal ObjectExtender(Control control, string label) {
                this.label = label;
                // Text the control already holds counts as its own text, not as the hint.
                modified = !TextUtil.IsEmpty(control.Text);
                if (!control.Focused) {
                    // Runs before TextChanged is hooked, so writing the hint here does not mark
                    // the text as modified.
                    Control_Leave(control, EventArgs.Empty);
                }
                TextBox textBox = control as TextBox;
                ComboBox comboBox = control as ComboBox;
                // An empty label removes the handlers instead of adding them; a new extender
                // starts with eventsHookedUp false.
                if (TextUtil.IsEmpty(label)) {
                    control.Enter -= new EventHandler(Control_Enter);
                    control.Leave -= new EventHandler(Control_Leave);
                    control.KeyDown -= new KeyEventHandler(Control_KeyDown);
                    control.MouseDown -= new MouseEventHandler(Control_MouseDown);
                    control.MouseEnter -= new EventHandler(Control_MouseEnter);
                    if (textBox != null) {
                        textBox.TextChanged -= new EventHandler(Control_TextModified);
                    }
                    if (comboBox != null) {
                        comboBox.TextChanged -= new EventHandler(Control_TextModified);
                    }
                    eventsHookedUp = false;
                } else {
                    if (!eventsHookedUp) {
                        control.Enter += new EventHandler(Control_Enter);
                        control.Leave += new EventHandler(Control_Leave);
                        control.KeyDown += new KeyEventHandler(Control_KeyDown);
                        control.MouseDown += new MouseEventHandler(Control_MouseDown);
                        control.MouseEnter += new EventHandler(Control_MouseEnter);
                        if (textBox != null) {
                            textBox.TextChanged += new EventHandler(Control_TextModified);
                        }
                        if (comboBox != null) {
                            comboBox.TextChanged += new EventHandler(Control_TextModified);
                        }
                        eventsHookedUp = true;
                    }
                }
            }

            private void Control_MouseEnter(object sender, EventArgs e) {
                Control_CheckSelect(sender);
            }

            /// <summary>
            /// When unedited text is selected, as Control_Enter leaves the hint, ignoreClick
            /// records that the next click or key must clear it. selectionLength stays -1 for any
            /// other control type.
            /// </summary>
            private void Control_CheckSelect(object sender) {
                Control control = sender as Control;
                if (control != null) {
                    TextBox textBox = control as TextBox;
                    ComboBox comboBox = control as ComboBox;
                    int selectionLength = -1;
                    if (textBox != null) {
                        selectionLength = textBox.SelectionLength;
                    }
                    if (comboBox != null) {
                        selectionLength = comboBox.SelectionLength;
                    }
                    if (!modified && selectionLength > 0) {
                        ignoreClick = true;
                    }
                }
            }

            private void Control_ResetText(object sender) {
                Control control = sender as Control;
                control.Text = String.Empty;
                // Clearing the text raised TextChanged; modified is reset so that an empty control
                // does not count as edited.
                modified = false;
            }

            /// <summary>
            /// A click on a selected hint empties the control; any other click passes with no
            /// change.
            /// </summary>
            private void Control_MouseDown(object sender, MouseEventArgs e) {
                if (ignoreClick) {
                    Control_ResetText(sender);
                }
                ignoreClick = false;
            }

            /// <summary>
            /// The selection is checked first, so typing over a selected hint clears it before the
            /// key's own character arrives, and that character then sets modified through
            /// TextChanged.
            /// </summary>
            private void Control_KeyDown(object sender, KeyEventArgs e) {
                Control_CheckSelect(sender);
                if (ignoreClick) {
                    Control_ResetText(sender);
                }
                ignoreClick = false;
            }

            private void Control_TextModified(object sender, EventArgs e) {
                modified = true;
            }

            internal void Control_Leave(object sender, EventArgs e) {
                Control control = sender as Control;
                if (control != null) {
                    // The hint is restored when the text is empty or was never edited, such as an
                    // older hint still shown.
                    isEmpty = (TextUtil.IsEmpty(control.Text) || (modified == false));
                    if (isEmpty) {
                        control.Text = label;
                        control.ForeColor = SystemColors.GrayText;
                        // Writing the hint raised TextChanged, which set modified; it is cleared
                        // so that the hint is not taken for user text.
                        modified = false;
                    }
                }
            }

            private void Control_Enter(object sender, EventArgs e) {
                // Acts only when the last Leave wrote the hint and the text still equals the
                // label.
                if (isEmpty) {
                    Control control = sender as Control;
                    TextBox textBox = sender as TextBox;
                    ComboBox comboBox = sender as ComboBox;
                    if ((control != null && control.Text == label)) {
                        if (textBox != null) {
                            textBox.SelectAll();
                        }
                        if (comboBox != null) {
                            comboBox.SelectAll();
                        }
                        // The normal text colour returns while the control is focused, and the
                        // hint stays selected so the first key or click replaces it.
                        control.ForeColor = SystemColors.WindowText;
                        modified = false;
                        Control_CheckSelect(sender);
                        isEmpty = false;
                    }
                }
            }

            internal string GetText(Control control) {
                // Text counts only once it has been edited; while the hint shows, modified is
                // false and an empty string comes back.
                if (this.modified) {
                    return control.Text;
                }
                return String.Empty;
            }
            internal string label;
            /// <summary>
            /// True from a Leave that wrote the hint until Control_Enter clears it.
            /// </summary>
            private bool isEmpty;
            private bool modified;
            private bool eventsHookedUp;
            /// <summary>
            /// Set by Control_CheckSelect, then used and cleared by the next MouseDown or KeyDown.
            /// </summary>
            private bool ignoreClick;
        }
    }
}
