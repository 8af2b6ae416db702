/*
 * Shows a small borderless window with a start-up label in the centre of the screen, and pumps
 * pending messages once so that it is drawn before Show returns. Close may be called from any
 * thread: it posts the close to the form's thread when needed, and does nothing if no form exists
 * or the form is already disposed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SOLRENEX.Welravik.Server
{
  /// <summary>
  /// The window shown while the servers start; FormMain closes it from its start task
  /// </summary>
  static class Splash
  {
    static Form form;

    public static void Show()
    {
      form = new Form();
      form.FormBorderStyle = FormBorderStyle.None;
      form.StartPosition = FormStartPosition.CenterScreen;
      form.ShowInTaskbar = false;
      form.Size = new Size(360, 120);
      form.Controls.Add(new Label()
      {
        Text = "Welravik server\nstarting...",
        Dock = DockStyle.Fill,
        TextAlign = ContentAlignment.MiddleCenter,
        Font = new Font(FontFamily.GenericSansSerif, 14F)
      });
      form.Show();
      Application.DoEvents();
    }

    public static void Close()
    {
      var f = form;
      if (f == null || f.IsDisposed)
        return;
      // BeginInvoke posts the close and returns without waiting for the window to go.
      if (f.InvokeRequired)
        f.BeginInvoke((MethodInvoker)f.Close);
      else
        f.Close();
    }
  }
}
