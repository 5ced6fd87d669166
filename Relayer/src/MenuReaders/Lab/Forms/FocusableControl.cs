/*
 * A control that can take focus and a tab stop and takes the focus whenever the mouse is pressed
 * on it.
 */
using System.Windows.Forms;

namespace MenuReaders.Lab.Forms {
	public class FocusableControl : Control {
		public FocusableControl() {
			base.SetStyle(ControlStyles.StandardClick | ControlStyles.Selectable, true);
			base.TabStop = true;
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			//освободить фокус ранее выделенного контрола
			base.Focus();
		}
	}
}
