namespace SOLRENEX.Utils.Validators {
	partial class DoubleValidator {
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}

		#endregion
	}
}
