/*
 * Value type carrying SMTP connection settings, with Read and Write mapping each field to a named
 * value under a registry key. Read falls back to built-in defaults for anything absent, and
 * booleans are kept in the registry as strings.
 */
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

namespace SOLRENEX.Smtp
{
    public struct SmtpSettings
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(SmtpSettings));

        public string Server;

        public int Port;

        public string From;

        public bool EnableSsl;

        public string User;

        public string Password;

        /// <summary>
        /// Only Read sets this from the registry. The constructor sets it to false, and Write does
        /// not store it.
        /// </summary>
        public bool ValidCertificate;
        
        public SmtpSettings(string server, int port, string from, bool ssl, string user, string password)
        {
            this.Server = server;
            this.Port = port;
            this.From = from;
            this.EnableSsl = ssl;
            this.User = user;
            this.Password = password;
            this.ValidCertificate = false;
        }

        /// <summary>
        /// Registry.SetValue writes the int port as a DWORD and the strings as strings. The bool
        /// goes through ToString and is stored as "True" or "False", which is the form the bool
        /// GetValue parses.
        /// </summary>
        public void Write(string key)
        {
            SetValue(key, "server", Server);
            SetValue(key, "port", Port);
            SetValue(key, "from", From);
            SetValue(key, "ssl", EnableSsl);
            SetValue(key, "user", User);
            SetValue(key, "password", Password);
        }

        /// <summary>
        /// Each value missing from the key gets the default shown. The key must be a full path
        /// starting with a root name such as HKEY_CURRENT_USER, as Registry.GetValue requires.
        /// </summary>
        public void Read(string key)
        {
            Server = GetValue(key, "server", "pod51011.outlook.com");
            Port = GetValue(key, "port", 587);
            From = GetValue(key, "from", "service@vendor.example");
            EnableSsl = GetValue(key, "ssl", true);
            User = GetValue(key, "user", "service@vendor.example");
            Password = GetValue(key, "password", "<password>");
            ValidCertificate = GetValue(key, "validcertificate", false);
        }

        private static int GetValue(string key, string name, int def)
        {
            // Registry.GetValue returns null when the key itself does not exist and the default
            // when only the value is missing, so both cases end at def.
            var res = Registry.GetValue(key, name, def);
            if(res == null)
            {
                res = def;
            }

            return (int)res;
        }

        private static string GetValue(string key, string name, string def)
        {
            var res = Registry.GetValue(key, name, def);
            if(res == null)
            {
                res = def;
            }

            return (string)res;
        }

        private static bool GetValue(string key, string name, bool def)
        {
            // The default is passed as a string because the stored value is text. For example, a
            // stored "False" gives false, and a missing key gives def.ToString(), which parses
            // back to def.
            var res = Registry.GetValue(key, name, def.ToString());
            if(res == null)
            {
                res = def.ToString();
            }

            return bool.Parse(((string)res));
        }

        private static void SetValue<T>(string key, string name, T value)
        {
            Registry.SetValue(key, name, value);
        }
    }
}
