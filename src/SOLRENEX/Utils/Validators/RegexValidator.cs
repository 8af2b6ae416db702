/*
 * A form component that checks a bound TextBox on demand: ValidateTextBox trims the text, tests
 * it, tints the box pink on failure and returns the result.
 */
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SOLRENEX.Utils.Validators {
	public class RegexValidator : Component {
		public TextBox TextBox { get; set; }
		public string RegEx { get; set; }
		public bool EmptyIsValid { get; set; }

		public RegexValidator() {
		}

		public RegexValidator(IContainer container) {
			container.Add(this);
		}

		protected virtual bool IsValid(string text) {
			// With no pattern, any non-empty text passes. IsMatch accepts a match anywhere in the
			// text, so a pattern needs ^ and $ to cover it all.
			return RegEx == null || Regex.IsMatch(text, RegEx);
		}

		public bool ValidateTextBox() {
			var text = TextBox.Text.Trim();
			var ok = text.Length == 0 ? EmptyIsValid : IsValid(text);
			TextBox.BackColor = ok ? SystemColors.Window : Color.LightPink;
			return ok;
		}
	}
}
