/*
 * Exposes the url, user and pswd settings of this service's configuration section. Each property
 * calls ReadValue on every access, so nothing is cached and changes to the underlying XML show up
 * on the next read.
 */
using System.Xml.Linq;

using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;

namespace SOLRENEX.Welravik.Server.Services.Influx
{
    public class InfluxConfig : ServiceConfig
    {
        public string Url { get { return ReadValue<string>("url"); } }

        public string User { get { return ReadValue<string>("user"); } }

        public string Pswd { get { return ReadValue<string>("pswd"); } }

        public InfluxConfig(XElement root) : base(root) { }
    }
}
