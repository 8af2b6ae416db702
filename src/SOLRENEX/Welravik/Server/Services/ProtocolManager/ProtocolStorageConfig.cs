/*
 * Configuration for the slot storage service. It adds nothing to ServiceConfig.
 */
using System.Xml.Linq;

using SOLRENEX.ServiceModel.MsgBus.Server;

namespace SOLRENEX.Welravik.Server.Services.ProtocolManager
{
    public class ProtocolStorageConfig : ServiceConfig
    {
        public ProtocolStorageConfig(XElement root)
            : base(root)
        {
        }
    }
}
