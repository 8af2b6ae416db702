/*
 * Exposes a device's XML settings as typed properties: DeviceConfig reads the name and port
 * attributes and hands the dbAccess section to DbConfig, which reads database name, address, port,
 * user and password values. Nothing is cached, so each property get reads the XML again.
 */
using SOLRENEX.Utils;

namespace SOLRENEX.Welravik.Server.Services
{ 
    public class DeviceConfig : XConfig
    {
        public string Name { get { return ReadAttribute<string>("name"); }}
        public int Port { get { return ReadAttribute<int>("port"); }}
        /// <summary>
        /// Each access builds a new DbConfig over the dbAccess section, so edits to the XML show up
        /// on the next read.
        /// </summary>
        public DbConfig Db { get { return GetSection<DbConfig>("dbAccess"); } }
        public DeviceConfig(System.Xml.Linq.XElement root)
            : base(root)
        {
        } 
    }

    public class DbConfig : XConfig
    {
        public string Name { get { return ReadName(); } }
        public string Address { get { return ReadAddress(); } }
        /// <summary>
        /// Read as uint, so a negative or non-numeric dbPort value cannot come back as a valid
        /// port.
        /// </summary>
        public uint Port { get { return ReadPort(); } } 
        public string User { get { return ReadUser(); } } 
        public string Password { get { return ReadPaswword(); } }
        public DbConfig(System.Xml.Linq.XElement root)
            : base(root)
        {
        }

        private string ReadName()
        {
            return ReadValue<string>("dbName");
        }

        private string ReadAddress()
        {
            return ReadValue<string>("dbAddress");
        }

        private uint ReadPort()
        {
            return ReadValue<uint>("dbPort");
        }

        private string ReadUser()
        {
            return ReadValue<string>("userName");
        }
        private string ReadPaswword()
        {
            return ReadValue<string>("password");
        }
    }
}
