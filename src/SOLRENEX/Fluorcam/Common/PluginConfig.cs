/*
 * Wraps a plugin's XML element; its "type" attribute names the class PluginManager.LoadPlugins
 * loads.
 */
using System.Xml.Linq;

using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Fluorcam.Common
{
    public class PluginConfig : XConfig
    {
        public PluginConfig(XElement root) : base(root)
        {
        }

        public string Type { get { return (ReadAttribute<string>("type")); } }
    }
}
