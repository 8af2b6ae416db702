namespace SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls {
	partial class EVROTECFakeControl {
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
			this.setVariableControl1 = new SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls.SetVariableControl();
			this.variablesControl1 = new SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls.VariablesControl();
			this.protocolControl1 = new SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls.ProtocolControl();
			this.SuspendLayout();
			// 
			// setVariableControl1
			// 
			this.setVariableControl1.Location = new System.Drawing.Point( 3, 3 );
			this.setVariableControl1.Name = "setVariableControl1";
			this.setVariableControl1.Size = new System.Drawing.Size( 311, 46 );
			this.setVariableControl1.TabIndex = 0;
			// 
			// variablesControl1
			// 
			this.variablesControl1.Location = new System.Drawing.Point( 338, 3 );
			this.variablesControl1.Name = "variablesControl1";
			this.variablesControl1.Size = new System.Drawing.Size( 354, 402 );
			this.variablesControl1.TabIndex = 1;
			// 
			// protocolControl1
			// 
			this.protocolControl1.Location = new System.Drawing.Point( 3, 55 );
			this.protocolControl1.Name = "protocolControl1";
			this.protocolControl1.Size = new System.Drawing.Size( 315, 104 );
			this.protocolControl1.TabIndex = 2;
			// 
			// EVROTECFakeControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.protocolControl1 );
			this.Controls.Add( this.variablesControl1 );
			this.Controls.Add( this.setVariableControl1 );
			this.Name = "EVROTECFakeControl";
			this.Size = new System.Drawing.Size( 698, 412 );
			this.ResumeLayout( false );
		}
		#endregion

		private SetVariableControl setVariableControl1;
		private VariablesControl variablesControl1;
    private ProtocolControl protocolControl1;
	}
}
