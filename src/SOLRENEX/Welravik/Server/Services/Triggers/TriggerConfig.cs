using System.Xml.Linq;

using SOLRENEX.Utils;

namespace SOLRENEX.Welravik.Server.Services.Triggers
{
    /// <summary>
    /// One &lt;trigger&gt; section of TriggersServiceConfig
    /// </summary>
    public class TriggerConfig : XConfig
    {
        /// <summary>
        /// Adds no settings of its own; everything is read through XConfig.
        /// </summary>
        public TriggerConfig(XElement root)
            : base(root)
        {
        }
    }
}
