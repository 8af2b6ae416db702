/*
 * Configuration section that loads its whole XML into an XConfig when .NET reads the section, then
 * answers GetSections through it.
 */
using System.Configuration;
using System.Xml;
using System.Xml.Linq;

using SOLRENEX.Utils;

namespace SOLRENEX.Fluorcam.Common
{
    public class XConfiguration: ConfigurationSection
    {
        private XConfig config;
        public static XConfiguration Get(string sectionName)
        {
            // Returns null when the section is missing or of another type.
            return (ConfigurationManager.GetSection(sectionName) as XConfiguration);
        }

        protected override void DeserializeSection(XmlReader reader)
        {
            var doc = XDocument.Load(reader);
            config = new XConfig(doc.Root);
        }

        public T[] GetSections<T>(string path)
        {
            return (config.GetSections<T>(path));
        }
    }
}
