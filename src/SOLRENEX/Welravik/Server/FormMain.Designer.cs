namespace SOLRENEX.Welravik.Server
{
  partial class FormMain
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.tabControlProgram = new System.Windows.Forms.TabControl();
      this.SuspendLayout();
      // 
      // tabControlProgram
      // 
      this.tabControlProgram.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControlProgram.Location = new System.Drawing.Point(0, 0);
      this.tabControlProgram.Name = "tabControlProgram";
      this.tabControlProgram.SelectedIndex = 0;
      this.tabControlProgram.Size = new System.Drawing.Size(752, 462);
      this.tabControlProgram.TabIndex = 1;
      // 
      // FormMain
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(752, 462);
      this.ControlBox = false;
      this.Controls.Add(this.tabControlProgram);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "FormMain";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Form1";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
      this.Shown += new System.EventHandler(this.Form_Shown);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.TabControl tabControlProgram;
  }
}
