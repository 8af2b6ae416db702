/*
 * Reads the spectrometer service's settings, including the port, the measuring period and the
 * command strings sent to the device. Each property re-reads the XML on access.
 */
using System;
using System.Xml.Linq;

using SOLRENEX.ServiceModel.MsgBus.Server;

using SOLRENEX.Utils;

namespace SOLRENEX.Welravik.Server.Services.Spectrometer
{
    class SpectrumConfig : ServiceConfig
    {
        public string Port { get { return base.ReadValue<string>("port"); } }

        /// <summary>
        /// Parsed with the invariant culture, so "00:00:05" means five seconds regardless of
        /// machine locale. A missing or malformed value throws on each read.
        /// </summary>
        public TimeSpan Period { get { return TimeSpan.Parse(base.ReadValue<string>("period"), System.Globalization.CultureInfo.InvariantCulture); } }

        public string CmdTake { get { return base.ReadValue<string>("take"); } }

        public string CmdSetITime { get { return base.ReadValue<string>("setitime"); } }

        public string CmdGetITime { get { return base.ReadValue<string>("getitime"); } }

        public string CmdGetConst { get { return base.ReadValue<string>("getconst"); } }

        // the SpectraPen fake instead of the spectrometer
        public string Fake { get { return base.ReadAttributeDef<string>("fake", string.Empty); } }

        public SpectrumConfig(System.Xml.Linq.XElement root) : base(root)
        {
        }
    }
}
