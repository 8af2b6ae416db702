/*
 * A form component that tints a bound TextBox pink when its text is an integer outside Min..Max.
 * It also swallows typed keys other than digits, minus and control keys.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SOLRENEX.Utils.Validators {
	public class IntValidator : Component {
		private TextBox textBox;

		public double Min { get; set; }
		public double Max { get; set; }

		public TextBox TextBox {
			get { return textBox; }
			// The handlers are removed from the previous box before the new one is hooked, so a
			// replaced box is no longer validated.
			set {
				if (textBox != null) {
					textBox.KeyPress -= TextBox_KeyPress;
					textBox.TextChanged -= TextBox_TextChanged;
				}
				textBox = value;
				if (textBox != null) {
					textBox.KeyPress += TextBox_KeyPress;
					textBox.TextChanged += TextBox_TextChanged;
				}
			}
		}

		public IntValidator() {
			Min = int.MinValue;
			Max = int.MaxValue;
		}

		public IntValidator(IContainer container) : this() {
			container.Add(this);
		}

		protected virtual double GetValue() {
			try {
				return int.Parse(TextBox.Text);
			}
			catch {
				// Text that does not parse, such as an empty box or a lone "-", yields Min, which
				// the range check does not mark.
				return Min;
			}
		}

		protected virtual void TextBox_KeyPress(object sender, KeyPressEventArgs e) {
			// Control characters such as backspace pass through; any other key that is not a digit
			// or '-' is dropped.
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '-')
				e.Handled = true;
		}

		private void TextBox_TextChanged(object sender, EventArgs e) {
			var value = GetValue();
			// Example: with Min 0 and Max 100, the text "150" gives 150 > 100 and the box turns
			// light pink, while "50" restores the window colour.
			TextBox.BackColor = value < Min || value > Max ? Color.LightPink : SystemColors.Window;
		}
	}
}
