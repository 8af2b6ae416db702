namespace SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls {
	partial class FakeControl {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing ) {
			if ( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.setVariableControl = new SetVariableControl();
			this.varControl = new VariablesControl();
			this.SuspendLayout();
			// 
			// setVariableControl
			// 
			this.setVariableControl.Location = new System.Drawing.Point( 13, 12 );
			this.setVariableControl.Name = "setVariableControl";
			this.setVariableControl.Size = new System.Drawing.Size( 311, 46 );
			this.setVariableControl.TabIndex = 9;
			// 
			// varControl
			// 
			this.varControl.Location = new System.Drawing.Point( 342, 12 );
			this.varControl.Name = "varControl";
			this.varControl.Size = new System.Drawing.Size( 354, 402 );
			this.varControl.TabIndex = 8;
			// 
			// FakeControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.setVariableControl );
			this.Controls.Add( this.varControl );
			this.Name = "FakeControl";
			this.Size = new System.Drawing.Size( 704, 430 );
			this.ResumeLayout( false );
		}
		#endregion

		private VariablesControl varControl;
		private SetVariableControl setVariableControl;
	}
}
