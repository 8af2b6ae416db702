/*
 * Lets the user edit SMTP server settings and keep a list of recipient addresses, working on the
 * ISmtp, IEmailList and ISmtpSettings objects passed to Attach. Attach fills the fields from the
 * list and the stored settings, then wires the buttons and change handlers as closures over those
 * three objects, so it must run before the control is used. Address edits go straight to the
 * IEmailList, and the list box is then redrawn from it. The server fields become a new
 * SmtpSettings only when Store is pressed.
 */
using System;
using Microsoft.Win32;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security;
using System.Net.Mail;
using System.Windows.Forms;
using SOLRENEX.Utils.Validators;

namespace SOLRENEX.Smtp.Controls
{
    public partial class SmtpControl : UserControl
    {
        public SmtpControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the fields before the handlers are wired. Setting the server and port boxes
        /// already runs textBoxSmtp_TextChanged, which InitializeComponent hooks up, so the Store
        /// button's state matches the loaded values.
        /// </summary>
        public void Attach(ISmtp smtp, IEmailList data, ISmtpSettings settings)
        {
            UpdateAddresses(data);
            UpdateServer(settings);

            // Test and Add stay disabled until the address box changes and passes the validator,
            // and Remove waits for a selection.
            buttonTest.Enabled = false;
            buttonAdd.Enabled = false;
            buttonRemove.Enabled = false;

            // The designer leaves the pattern null, so address validation only works after these
            // assignments.
            emailValidator.TextBox = textBoxAddress;
            emailValidator.RegEx = SmtpConst.EMAIL_REGEX;
            emailValidator.EmptyIsValid = true;

            buttonAdd.Click += (object sender, EventArgs e) =>
            {
                // The text is read before the box is cleared below. If AddEmail then rejects it,
                // for example as a duplicate, the error is shown and the typed address is not put
                // back.
                string str = textBoxAddress.Text;
                
                if (!emailValidator.ValidateTextBox())
                {
                    MessageBox.Show("This is not valid email address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                textBoxAddress.Text = string.Empty;
                try
                {
                    data.AddEmail(str);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs on success and failure alike, so the list box shows what the list actually
                // holds.
                UpdateAddresses(data);
            };

            buttonRemove.Click += (object sender, EventArgs e) =>
            {
                // SelectedIndex is -1 when nothing is chosen.
                int n = listAddresses.SelectedIndex;
                if (n < 0)
                {
                    return;
                }

                string str = (string)listAddresses.Items[n];
                data.RemoveEmail(str);
                // UpdateAddresses clears the items, which drops the selection and disables Remove
                // again.
                UpdateAddresses(data);
            };

            buttonTest.Click += (object sender, EventArgs e) =>
            {
                if (!emailValidator.ValidateTextBox())
                {
                    MessageBox.Show("This is not valid email address", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                try
                {
                    // Sends a fixed test message to the address in the box, not to the stored
                    // list. Any exception from SendEmail, including one caused by a bad setting,
                    // shows only "Test failed".
                    smtp.SendEmail(textBoxAddress.Text, "test-smtp", "data");

                    MessageBox.Show("Test successful", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch
                {
                    MessageBox.Show("Test failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            textBoxAddress.TextChanged += (object sender, EventArgs e) =>
            {
                var emailOk = emailValidator.ValidateTextBox();
                buttonTest.Enabled = emailOk;
                buttonAdd.Enabled = emailOk;
            };

            listAddresses.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                buttonRemove.Enabled = listAddresses.SelectedIndex >= 0;
            };

            buttonStore.Click += (object sender, EventArgs e) =>
            {
                var server = textBoxSmtp.Text;
                if (!IsValidServer(server))
                {
                    MessageBox.Show("Server's name is not valid", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                var portStr = textBoxPort.Text;
                if (!IsValidPort(portStr))
                {
                    MessageBox.Show("Port number is not valid value", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // IsValidPort has already shown that the text parses as an int, so int.Parse
                // cannot throw here.
                var port = int.Parse(portStr);
                var isSsl = checkEnableSsl.Checked;
                var from = textBoxFrom.Text;
                var user = textBoxUser.Text;
                var pass = textBoxPassword.Text;

                // The constructor sets ValidCertificate to false, so settings stored from this
                // form always carry that value.
                settings.Settings = new SmtpSettings(server, port, from, isSsl, user, pass);
                MessageBox.Show("Settings was stored", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
        }

        /// <summary>
        /// Uri.CheckHostName accepts DNS names and IPv4 or IPv6 literals. An empty box, or text
        /// such as "a b", gives Unknown and fails.
        /// </summary>
        private bool IsValidServer(string server)
        {
            return Uri.CheckHostName(server) != UriHostNameType.Unknown;
        }

        /// <summary>
        /// Only checks that the text parses as an int: "587" passes, while "" or "58x" fails.
        /// </summary>
        private bool IsValidPort(string port)
        {
            var num = 0;
            return int.TryParse(port, out num);
        }

        /// <summary>
        /// Rebuilds the list box from the list's current addresses. Clearing drops any selection,
        /// so Remove ends up disabled.
        /// </summary>
        private void UpdateAddresses(IEmailList data)
        {
            listAddresses.Items.Clear();
            listAddresses.Items.AddRange(data.GetAddresses());
            buttonRemove.Enabled = (listAddresses.SelectedIndex >= 0);
        }

        /// <summary>
        /// Copies the stored settings into the form. These assignments fire the server and port
        /// TextChanged handler.
        /// </summary>
        private void UpdateServer(ISmtpSettings settings)
        {
            var s = settings.Settings;

            textBoxSmtp.Text = s.Server;
            textBoxPort.Text = s.Port.ToString();
            textBoxFrom.Text = s.From;
            textBoxUser.Text = s.User;
            checkEnableSsl.Checked = s.EnableSsl;
            textBoxPassword.Text = s.Password;
        }

        /// <summary>
        /// Hooked to both the server box and the port box, so Store is enabled only while both hold
        /// valid text.
        /// </summary>
        private void textBoxSmtp_TextChanged(object sender, EventArgs e)
        {
            var server = textBoxSmtp.Text;
            var portString = textBoxPort.Text;
            var serverValid = IsValidServer(server);
            var portValid = IsValidPort(portString);

            buttonStore.Enabled = serverValid && portValid;
        }
    }
}
