/*
 * Shows whether the GSM modem is present, polling it every two seconds, and edits the phone list
 * the alerts go to. Numbers are checked against a regular expression before they are added. Add
 * and remove both reload the whole list afterwards. Attach must be called first, since the timer
 * and the buttons use the modem, list and pattern it sets.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SOLRENEX.Hardware.Gsm;
using SOLRENEX.Welravik.Common;

namespace SOLRENEX.Welravik.Server
{
  /// <summary>
  /// The SMS side of the "SMTP + GSM" tab: the modem state and the phone list the alerts go to
  /// </summary>
  public class GsmControl : UserControl
  {
    IGsm gsm;
    IPhoneList phones;
    Regex regex;

    Label labelState = new Label() { Text = "Modem: ?", Location = new Point(3, 3), AutoSize = true };
    ListBox listPhones = new ListBox() { Location = new Point(3, 22), Size = new Size(210, 121) };
    TextBox textPhone = new TextBox() { Location = new Point(80, 150), Width = 133 };
    TextBox textDescription = new TextBox() { Location = new Point(80, 176), Width = 133 };
    Button buttonAdd = new Button() { Text = "Add", Location = new Point(3, 204), Width = 100 };
    Button buttonRemove = new Button() { Text = "Remove", Location = new Point(113, 204), Width = 100 };
    /// <summary>
    /// This is a Windows Forms timer, so its ticks run on the UI thread and can set the label
    /// directly.
    /// </summary>
    Timer timer = new Timer() { Interval = 2000 };

    public GsmControl()
    {
      Controls.Add(new Label() { Text = "Phone:", Location = new Point(3, 153), AutoSize = true });
      Controls.Add(new Label() { Text = "Description:", Location = new Point(3, 179), AutoSize = true });
      Controls.AddRange(new Control[] { labelState, listPhones, textPhone, textDescription, buttonAdd, buttonRemove });
      buttonAdd.Click += buttonAdd_Click;
      buttonRemove.Click += buttonRemove_Click;
      timer.Tick += (sender, e) => UpdateState();
      // The timer is in no components container, so it is disposed together with the control here.
      Disposed += (sender, e) => timer.Dispose();
    }

    public void Attach(IGsm gsm, IPhoneList phones, string phoneRegex)
    {
      this.gsm = gsm;
      this.phones = phones;
      // An invalid pattern makes the Regex constructor throw ArgumentException, before the list is
      // filled or the timer starts.
      this.regex = new Regex(phoneRegex);
      UpdateList();
      UpdateState();
      timer.Start();
    }

    void UpdateState()
    {
      // It runs at Attach and then on every tick, so the label trails a change in the modem by
      // about two seconds at most.
      labelState.Text = gsm.TestPresent() ? "Modem: ready" : "Modem: not ready";
    }

    void UpdateList()
    {
      listPhones.Items.Clear();
      listPhones.Items.AddRange(phones.GetNumbers());
    }

    void buttonAdd_Click(object sender, EventArgs e)
    {
      var phone = textPhone.Text.Trim();
      // The number is trimmed before the test. IsMatch accepts a match anywhere unless the pattern
      // is anchored.
      if (!regex.IsMatch(phone))
      {
        MessageBox.Show(string.Format("Invalid phone number: {0}", phone), "GSM", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      try
      {
        phones.AddPhone(phone, textDescription.Text);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "GSM", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // The boxes are cleared only after a successful add, so a rejected entry stays in place to
      // be corrected.
      textPhone.Text = textDescription.Text = string.Empty;
      UpdateList();
    }

    void buttonRemove_Click(object sender, EventArgs e)
    {
      if (listPhones.SelectedItem == null)
        return;
      try
      {
        // The cast assumes that the list items are the number strings that GetNumbers returned.
        phones.RemovePhone((string)listPhones.SelectedItem);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "GSM", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      // The list is reloaded even after a failed remove, so it shows what the phone list holds
      // now.
      UpdateList();
    }
  }
}
