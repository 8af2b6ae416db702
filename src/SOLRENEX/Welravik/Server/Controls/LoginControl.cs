/*
 * A login panel kept centred in its area, with user and password boxes and Login and Hide buttons.
 * The buttons only raise OnLogin and OnHide, and whoever handles OnLogin checks the credentials.
 * SetParent docks the control over the whole form and brings it to the front, covering the form's
 * other controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SOLRENEX.Welravik.Server.Controls
{
  /// <summary>
  /// The login screen FormMain shows in place of its tabs: user name, password, Login and Hide
  /// </summary>
  public class LoginControl : UserControl
  {
    public event EventHandler OnLogin;
    public event EventHandler OnHide;

    TextBox textUser = new TextBox() { Location = new Point(110, 20), Width = 160 };
    TextBox textPassword = new TextBox() { Location = new Point(110, 50), Width = 160, UseSystemPasswordChar = true };
    Button buttonLogin = new Button() { Text = "Login", Location = new Point(110, 85), Width = 75 };
    Button buttonHide = new Button() { Text = "Hide", Location = new Point(195, 85), Width = 75 };

    public string UserName
    {
      get { return textUser.Text; }
      set { textUser.Text = value; }
    }

    public string Password
    {
      get { return textPassword.Text; }
      set { textPassword.Text = value; }
    }

    public LoginControl()
    {
      var panel = new Panel() { Size = new Size(300, 125), Anchor = AnchorStyles.None };
      panel.Controls.Add(new Label() { Text = "User name:", Location = new Point(20, 23), AutoSize = true });
      panel.Controls.Add(new Label() { Text = "Password:", Location = new Point(20, 53), AutoSize = true });
      panel.Controls.AddRange(new Control[] { textUser, textPassword, buttonLogin, buttonHide });
      Controls.Add(panel);
      // The fixed 300 by 125 panel is recentred on every resize; for example, an 800 by 600
      // control places it at (250, 237).
      Resize += (sender, e) => panel.Location = new Point((Width - panel.Width) / 2, (Height - panel.Height) / 2);

      // Both handlers run with this control as sender; with no subscriber, a click does nothing.
      buttonLogin.Click += (sender, e) => { if (OnLogin != null) OnLogin(this, EventArgs.Empty); };
      buttonHide.Click += (sender, e) => { if (OnHide != null) OnHide(this, EventArgs.Empty); };
      // Pressing Enter in the password box acts as a Login click, so it raises OnLogin the same
      // way.
      textPassword.KeyDown += (sender, e) => { if (e.KeyCode == Keys.Enter) buttonLogin.PerformClick(); };
    }

    public void SetParent(Form form)
    {
      // Docking to fill and bringing the control to the front let it hide the form's other
      // controls until it is removed.
      Dock = DockStyle.Fill;
      form.Controls.Add(this);
      BringToFront();
    }
  }
}
