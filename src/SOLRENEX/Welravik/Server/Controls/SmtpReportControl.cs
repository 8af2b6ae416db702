/*
 * Shows a SmtpReportService's report period and last send time, and sends a report on demand.
 * Attach must be called once before use, since UpdateLast and the button both read the service.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SOLRENEX.Welravik.Server.Services.SmtpReport;

namespace SOLRENEX.Welravik.Server.Controls
{
  /// <summary>
  /// The "Report" tab: the report period, when the last report was sent, and Send now
  /// </summary>
  public class SmtpReportControl : UserControl
  {
    SmtpReportService service;

    Label labelPeriod = new Label() { Location = new Point(6, 6), AutoSize = true };
    Label labelLast = new Label() { Location = new Point(6, 30), AutoSize = true };
    Button buttonSend = new Button() { Text = "Send now", Location = new Point(6, 56), Width = 100 };

    public SmtpReportControl()
    {
      Dock = DockStyle.Fill;
      Controls.AddRange(new Control[] { labelPeriod, labelLast, buttonSend });
      buttonSend.Click += buttonSend_Click;
    }

    public void Attach(SmtpReportService service)
    {
      this.service = service;
      labelPeriod.Text = string.Format("Period: {0}", service.Period);
      UpdateLast();
      // The label is refreshed again once the window handle exists, which covers LastSent changes
      // that the handler below skipped.
      HandleCreated += (sender, e) => UpdateLast();
      service.LastSent.OnChange += (prop) =>
      {
        // BeginInvoke runs the update on the UI thread whatever thread raises OnChange. It would
        // throw without a handle, so such changes are skipped and left to the HandleCreated
        // refresh.
        if (IsHandleCreated)
          BeginInvoke((MethodInvoker)UpdateLast);
      };
    }

    void UpdateLast()
    {
      // A null or empty value is shown as "never".
      labelLast.Text = string.Format("Last sent: {0}", string.IsNullOrEmpty(service.LastSent.Value) ? "never" : service.LastSent.Value);
    }

    void buttonSend_Click(object sender, EventArgs e)
    {
      try
      {
        service.SendNow();
        UpdateLast();
      }
      catch (Exception ex)
      {
        // A failed send is reported in a message box, and the label keeps its old value.
        MessageBox.Show(ex.Message, "Report", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
  }
}
