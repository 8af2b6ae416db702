namespace SOLRENEX.Welravik.Server
{
  partial class WelravikControl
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
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage4 = new System.Windows.Forms.TabPage();
      this.busControl = new SOLRENEX.Welravik.Server.MsgBusControl();
      this.buttonShuttdown = new System.Windows.Forms.Button();
      this.buttonHide = new System.Windows.Forms.Button();
      this.kerberosControl = new Kerberos.GUI.KerberosControl();
      this.tabPage5 = new System.Windows.Forms.TabPage();
      this.gsmControl = new SOLRENEX.Welravik.Server.GsmControl();
      this.smtpControl = new SOLRENEX.Smtp.Controls.SmtpControl();
      this.tabPage6 = new System.Windows.Forms.TabPage();
      this.monitorControl = new SOLRENEX.Plant.Server.Controls.MonitorControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.lightCalibrationControl = new SOLRENEX.Welravik.Server.Controls.LightCalibrationControl();
      this.tabControl1.SuspendLayout();
      this.tabPage4.SuspendLayout();
      this.tabPage5.SuspendLayout();
      this.tabPage6.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.SuspendLayout();
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPage4);
      this.tabControl1.Controls.Add(this.tabPage5);
      this.tabControl1.Controls.Add(this.tabPage6);
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl1.Location = new System.Drawing.Point(0, 0);
      this.tabControl1.Multiline = true;
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(737, 518);
      this.tabControl1.TabIndex = 3;
      // 
      // tabPage4
      // 
      this.tabPage4.Controls.Add(this.busControl);
      this.tabPage4.Controls.Add(this.buttonShuttdown);
      this.tabPage4.Controls.Add(this.buttonHide);
      this.tabPage4.Controls.Add(this.kerberosControl);
      this.tabPage4.Location = new System.Drawing.Point(4, 22);
      this.tabPage4.Name = "tabPage4";
      this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage4.Size = new System.Drawing.Size(729, 492);
      this.tabPage4.TabIndex = 0;
      this.tabPage4.Text = "Users";
      this.tabPage4.UseVisualStyleBackColor = true;
      // 
      // busControl
      // 
      this.busControl.Location = new System.Drawing.Point(335, 4);
      this.busControl.Name = "busControl";
      this.busControl.Size = new System.Drawing.Size(150, 150);
      this.busControl.TabIndex = 7;
      // 
      // buttonShuttdown
      // 
      this.buttonShuttdown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonShuttdown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      this.buttonShuttdown.Location = new System.Drawing.Point(611, 6);
      this.buttonShuttdown.Name = "buttonShuttdown";
      this.buttonShuttdown.Size = new System.Drawing.Size(112, 87);
      this.buttonShuttdown.TabIndex = 6;
      this.buttonShuttdown.Text = "Server Shuttdown";
      this.buttonShuttdown.UseVisualStyleBackColor = true;
      // 
      // buttonHide
      // 
      this.buttonHide.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonHide.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      this.buttonHide.Location = new System.Drawing.Point(611, 99);
      this.buttonHide.Name = "buttonHide";
      this.buttonHide.Size = new System.Drawing.Size(112, 87);
      this.buttonHide.TabIndex = 5;
      this.buttonHide.Text = "Logout \r\n&& \r\nMinimize";
      this.buttonHide.UseVisualStyleBackColor = true;
      // 
      // kerberosControl
      // 
      this.kerberosControl.Dock = System.Windows.Forms.DockStyle.Left;
      this.kerberosControl.Location = new System.Drawing.Point(3, 3);
      this.kerberosControl.Name = "kerberosControl";
      this.kerberosControl.Size = new System.Drawing.Size(326, 486);
      this.kerberosControl.TabIndex = 2;
      // 
      // tabPage5
      // 
      this.tabPage5.Controls.Add(this.gsmControl);
      this.tabPage5.Controls.Add(this.smtpControl);
      this.tabPage5.Location = new System.Drawing.Point(4, 22);
      this.tabPage5.Name = "tabPage5";
      this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage5.Size = new System.Drawing.Size(729, 492);
      this.tabPage5.TabIndex = 1;
      this.tabPage5.Text = "SMTP + GSM";
      this.tabPage5.UseVisualStyleBackColor = true;
      // 
      // gsmControl
      // 
      this.gsmControl.AutoSize = true;
      this.gsmControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.gsmControl.Location = new System.Drawing.Point(519, 4);
      this.gsmControl.Name = "gsmControl";
      this.gsmControl.Size = new System.Drawing.Size(219, 247);
      this.gsmControl.TabIndex = 2;
      // 
      // smtpControl
      // 
      this.smtpControl.AutoScroll = true;
      this.smtpControl.AutoSize = true;
      this.smtpControl.Location = new System.Drawing.Point(6, 6);
      this.smtpControl.Name = "smtpControl";
      this.smtpControl.Size = new System.Drawing.Size(509, 241);
      this.smtpControl.TabIndex = 1;
      // 
      // tabPage6
      // 
      this.tabPage6.Controls.Add(this.monitorControl);
      this.tabPage6.Location = new System.Drawing.Point(4, 22);
      this.tabPage6.Name = "tabPage6";
      this.tabPage6.Size = new System.Drawing.Size(729, 492);
      this.tabPage6.TabIndex = 2;
      this.tabPage6.Text = "Rules + Alerts";
      this.tabPage6.UseVisualStyleBackColor = true;
      // 
      // monitorControl
      // 
      this.monitorControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.monitorControl.Location = new System.Drawing.Point(0, 0);
      this.monitorControl.Name = "monitorControl";
      this.monitorControl.Size = new System.Drawing.Size(729, 492);
      this.monitorControl.TabIndex = 0;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.lightCalibrationControl);
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(729, 492);
      this.tabPage1.TabIndex = 3;
      this.tabPage1.Text = "Light calibration";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // lightCalibrationControl
      // 
      this.lightCalibrationControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lightCalibrationControl.Location = new System.Drawing.Point(3, 3);
      this.lightCalibrationControl.Name = "lightCalibrationControl";
      this.lightCalibrationControl.Size = new System.Drawing.Size(723, 486);
      this.lightCalibrationControl.TabIndex = 0;
      // 
      // WelravikControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.tabControl1);
      this.Name = "WelravikControl";
      this.Size = new System.Drawing.Size(737, 518);
      this.tabControl1.ResumeLayout(false);
      this.tabPage4.ResumeLayout(false);
      this.tabPage5.ResumeLayout(false);
      this.tabPage5.PerformLayout();
      this.tabPage6.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabPage4;
    public Kerberos.GUI.KerberosControl kerberosControl;
    private System.Windows.Forms.TabPage tabPage5;
    public SOLRENEX.Welravik.Server.GsmControl gsmControl;
    public SOLRENEX.Smtp.Controls.SmtpControl smtpControl;
    private System.Windows.Forms.TabPage tabPage6;
    public System.Windows.Forms.Button buttonShuttdown;
    public System.Windows.Forms.Button buttonHide;
    public SOLRENEX.Plant.Server.Controls.MonitorControl monitorControl;
    public SOLRENEX.Welravik.Server.MsgBusControl busControl;
    private System.Windows.Forms.TabPage tabPage1;
    public SOLRENEX.Welravik.Server.Controls.LightCalibrationControl lightCalibrationControl;
  }
}
