namespace SOLRENEX.Welravik.Server
{
  partial class MsgBusControl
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
      this.listBoxConnections = new System.Windows.Forms.ListBox();
      this.SuspendLayout();
      // 
      // listBoxConnections
      // 
      this.listBoxConnections.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listBoxConnections.FormattingEnabled = true;
      this.listBoxConnections.Location = new System.Drawing.Point(0, 0);
      this.listBoxConnections.Name = "listBoxConnections";
      this.listBoxConnections.Size = new System.Drawing.Size(150, 150);
      this.listBoxConnections.TabIndex = 0;
      // 
      // MsgBusControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.listBoxConnections);
      this.Name = "MsgBusControl";
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.ListBox listBoxConnections;
  }
}
