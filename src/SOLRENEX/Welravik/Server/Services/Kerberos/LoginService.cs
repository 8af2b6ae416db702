/*
 * Checks a login name and password against a MySQL database whose connection details come from the
 * service's KerberosConfig. Each Login call builds a connection string, creates a new
 * MySqlAuthenticator and returns its result, so no connection is kept between calls.
 */
using SOLRENEX.Authentication;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using System.Xml.Linq;

namespace SOLRENEX.Welravik.Server.Services.Kerberos
{
    public class LoginService : Service, ILoginService
    {
        public static readonly string TypeID = "login";
        private KerberosConfig cfg;

        /// <summary>
        /// The base name is always "login", whatever name the config carries.
        /// </summary>
        public LoginService(PoolService pool, KerberosConfig cfg, string path)
            : base(pool, "login")
        {
            this.cfg = cfg;
        }

        public AuthenticationResult Login(string loginName, string password)
        {
            var connstr = MySqlAuthenticator.GetMySqlConnectionString(
                this.cfg.Db.Address, this.cfg.Db.Port, this.cfg.Db.Name, this.cfg.Db.User, this.cfg.Db.Password);
            MySqlAuthenticator authenticator = new MySqlAuthenticator(connstr);
            return authenticator.GetAuthentization(loginName, password);
        }
    }

    public class KerberosConfig : ServiceConfig
    {
        public string ConfigText
        {
            get
            {
                return GetText();
            }
        }

        public DbConfig Db
        {
            get
            {
                return GetDbConfig();
            }
        }

        public KerberosConfig(XElement root)
            : base(root)
        {

        }

        /// <summary>
        /// Returns the whole owning XML document as text, not just this service's element.
        /// </summary>
        protected string GetText()
        {
            return Root.Document.ToString();
        }

        private DbConfig GetDbConfig()
        {
            // dbAccess is looked up as a sibling under the parent element, not inside this
            // service's element; if it is absent, Element yields null and that null is passed to
            // DbConfig.
            return new DbConfig(Root.Parent.Element("dbAccess"));
        }
    }
}
