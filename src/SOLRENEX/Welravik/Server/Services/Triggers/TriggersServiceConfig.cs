/*
 * Exposes each "trigger" section of this service's configuration as a TriggerConfig through
 * GetSections, re-reading the XML on every access of Triggers.
 */
using System.Xml.Linq;

using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Server.Services.Triggers
{
    public class TriggersServiceConfig : ServiceConfig
    {
        public TriggerConfig[] Triggers { get { return base.GetSections<TriggerConfig>("trigger"); } }

        public TriggersServiceConfig(XElement root)
            : base(root)
        {
        }
    }
}
