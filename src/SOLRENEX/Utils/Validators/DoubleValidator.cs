/*
 * The double-valued version of IntValidator. It overrides how the text is parsed and which
 * keystrokes are allowed.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace SOLRENEX.Utils.Validators {
	public partial class DoubleValidator : IntValidator {
		#region Constructors

		public DoubleValidator() {
			InitializeComponent();
		}

		public DoubleValidator(IContainer container) {
			container.Add(this);

			InitializeComponent();
		}

		#endregion

		protected override double GetValue() {
			try {
				// double.Parse follows the current culture. Unparsable or empty text yields Min
				// instead of throwing.
				return double.Parse(TextBox.Text);
			}
			catch {
				return Min;
			}
		}

		protected override void TextBox_KeyPress(object sender, KeyPressEventArgs e) {
			// Allows digits, '-', ',' and control keys. ',' is the only separator accepted.
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '-' && e.KeyChar != ',') {
				e.Handled = true;
				return;
			}
		}
	}
}
