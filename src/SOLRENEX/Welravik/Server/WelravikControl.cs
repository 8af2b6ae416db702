/*
 * Builds the per-server tab. WelravikPage fills itself with a WelravikControl and exposes that
 * control's designer-made children through properties, so FormMain can bind services without
 * reaching into them. Extra tabs are appended after the designer tabs, and optional ones are
 * hidden or removed.
 */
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

    /// <summary>
    /// The control becomes the child of a new tab appended after the designer tabs. It is not
    /// docked, so it keeps its own size.
    /// </summary>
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
    public WelravikControl welravikControl;

    public KerberosControl KerberosControl { get { return welravikControl.kerberosControl; } }
    public GsmControl GsmControl { get { return welravikControl.gsmControl; } }
    public SmtpControl SmptControl { get { return welravikControl.smtpControl; } }
    public MonitorControl Monitor { get { return welravikControl.monitorControl; } }
    public MsgBusControl BusControl { get { return welravikControl.busControl; } }
    public LightCalibrationControl LightCalibrationControl { get { return welravikControl.lightCalibrationControl; } }

    public WelravikPage()
    {
      welravikControl = new WelravikControl();
      this.Controls.Add(welravikControl);
      welravikControl.Dock = DockStyle.Fill;
      this.BackColor = SystemColors.Control;
      this.UseVisualStyleBackColor = false;
    }

    internal void Add(string caption, UserControl control)
    {
      welravikControl.AddPage(caption, control);
    }

    /// <summary>
    /// Only hides the control; the Users tab and its other controls stay.
    /// </summary>
    public void RemoveKerberosControl()
    {
      KerberosControl.Visible = false;
    }

    /// <summary>
    /// The lookup uses the designer Name values "tabControl1" and "tabPage1", so renaming either in
    /// the designer breaks this removal.
    /// </summary>
    public void RemoveLightCalibrationControl()
    {
      (welravikControl.Controls["tabControl1"] as TabControl).Controls.RemoveByKey("tabPage1");
    }
  }
}
