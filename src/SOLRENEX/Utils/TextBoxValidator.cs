/*
 * Static helpers for numeric text boxes. The KeyPress handlers block characters that can't be part
 * of a number. The TextChanged checks either rewrite the text into range or colour the box and
 * return whether its value is valid.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SOLRENEX.Utils {
    public class TextBoxValidator {

        [Obsolete("Old implementation - use Validators in SOLRENEX.Utils.Validators")]
        public static void NumTextBoxChanged(TextBoxBase tb, int min, int max) {

            int val;
            try {
                // Any parse failure, including empty text or a leading '-', resets the text to
                // min.
                val = int.Parse(tb.Text);
            }
            catch (Exception) {
                tb.Text = min.ToString();
                return;
            }

            // With min 1 and max 10, "0" becomes "1", "25" becomes "10" and "5" is left alone.
            // Setting Text raises TextChanged again, and the new value then passes.
            if (val < min) {
                tb.Text = min.ToString();
                return;
            }
            if (val > max) {
                tb.Text = max.ToString();
                return;
            }
        }

        [Obsolete("Old implementation - use Validators in SOLRENEX.Utils.Validators")]
        public static void NumTextBoxKeypress(TextBoxBase tb, KeyPressEventArgs e) {
            // Control characters such as backspace pass through, so editing still works.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)) {
                e.Handled = true;
                return;
            }
        }



        public static void AdvNumTextBoxKeypress(TextBoxBase tb, KeyPressEventArgs e) {
            // '.' and '-' are let through anywhere and any number of times. Whether the result is
            // a number is decided by AdvNumTextBoxChanged.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.'
                                                                                        && e.KeyChar != '-'))
            {
                e.Handled = true;
                return;
            }
        }

		public static bool AdvNumTextBoxChanged(TextBoxBase tb, double min, double max)
		{
			double val = 0;
			// TryParse uses the current culture, so which decimal separator parses depends on the
			// system settings.
			bool parsed = double.TryParse(tb.Text, out val);
			if (parsed)
			{
				// Out-of-range and unparsable text both turn the box light pink and return false.
				// A valid value restores a white background.
				if (val < min || val > max)
				{
					tb.BackColor = Color.LightPink;
					return false;
				}
				else
					tb.BackColor = Color.White;

				return true;
			}
			else
			{
				tb.BackColor = Color.LightPink;
				return false;
			}
		}


    }
}
