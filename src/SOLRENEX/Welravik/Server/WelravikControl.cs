using System.Drawing;
using System.Windows.Forms;
using Kerberos.GUI;
using SOLRENEX.Plant.Server.Controls;
using SOLRENEX.Smtp.Controls;
using SOLRENEX.Welravik.Server.Controls;

namespace SOLRENEX.Welravik.Server
{
  public partial class WelravikControl : UserControl
  {
    public WelravikControl()
    {
      InitializeComponent();
    }

    internal void AddPage(string caption, UserControl control)
    {
      TabPage page = new TabPage();
      page.Text = caption;
      control.Parent = page;
      this.tabControl1.TabPages.Add(page);
    }
  }

  class WelravikPage : TabPage
  {
    public WelravikControl fctrl;

    public KerberosControl KerberosControl { get { return fctrl.kerberosControl; } }
    public GsmControl GsmControl { get { return fctrl.gsmControl; } }
    public SmtpControl SmptControl { get { return fctrl.smtpControl; } }
    public MonitorControl Monitor { get { return fctrl.monitorControl; } }
    public MsgBusControl BusControl { get { return fctrl.busControl; } }
    public LightCalibrationControl LightCalibrationControl { get { return fctrl.lightCalibrationControl; } }

    public WelravikPage()
    {
      fctrl = new WelravikControl();
      this.Controls.Add(fctrl);
      fctrl.Dock = DockStyle.Fill;
      this.BackColor = SystemColors.Control;
      this.UseVisualStyleBackColor = false;
    }

    internal void Add(string caption, UserControl control)
    {
      fctrl.AddPage(caption, control);
    }

    public void RemoveKerberosControl()
    {
      KerberosControl.Visible = false;
    }

    public void RemoveLightCalibrationControl()
    {
      (fctrl.Controls["tabControl1"] as TabControl).Controls.RemoveByKey("tabPage1");
    }
  }
}
