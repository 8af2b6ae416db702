/*
 * Adds XmlConfig lookups for service elements under the root's device element and for the section
 * elements of the service named "welravik". Both methods log any exception through the shared
 * logger and return null or an empty array instead of throwing, so callers must check results.
 */
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SOLRENEX.Welravik.Common
{
    public static class XmlConfigExtension
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(XmlConfig));

        /// <summary>
        /// Returns the first direct child element named service whose name attribute matches
        /// exactly; if device is missing, the foreach over null throws, which is logged and yields
        /// null.
        /// </summary>
        public static XmlElement GetCfgService(this XmlConfig cfg, string name) { 
            try
            {                
                foreach (XmlNode node in cfg.DocumentElement["device"]) {
                    if (node.NodeType == XmlNodeType.Element) {
                        XmlElement elem = (XmlElement)node;
                        if (elem.Name == "service" && elem.GetAttribute("name") == name) { 
                            return elem;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
            return null;
        }

        public static XmlElement[] GetCfgSections(this XmlConfig cfg) {
            var list = new List<XmlElement>();
            try
            {                                
                XmlElement fytoService = cfg.GetCfgService("welravik");                
                // If the service is missing, indexing null throws and is caught, giving an empty
                // array; a missing sections child also leaves the list empty.
                fytoService = fytoService["sections"];
                if (fytoService != null)
                {
                    foreach (XmlNode node in fytoService)
                    {
                        if (node.NodeType == XmlNodeType.Element)
                        {
                            XmlElement elem = (XmlElement)node;
                            if (elem.Name == "section")
                            {
                                list.Add(elem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
            return list.ToArray();
        }
    }
}
