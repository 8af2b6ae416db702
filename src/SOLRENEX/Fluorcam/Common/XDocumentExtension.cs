/*
 * Reads and updates one attribute of the first element an XPath expression matches, returning a
 * default or false when element or attribute is absent.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SOLRENEX.Fluorcam.Common
{
    public static class XDocumentExtension
    {
        public static T ReadAttribute<T>(this XDocument doc, string path, string attr, T def)
        {
            XElement e = doc.XPathSelectElement(path);
            if (e == null)
            {
                return (def);
            }
            XAttribute a = e.Attribute(attr);
            if (a == null)
            {
                return (def);
            }

            // Converts through XAttribute's explicit conversion operators at run time, so T must
            // be a type they support, such as string, int or bool.
            return ((T)(dynamic)(a));
        }

        public static bool WriteAttribute<T>(this XDocument doc, string path, string attribute, string value)
        {
            XElement e = doc.XPathSelectElement(path);
            if (e == null)
            {
                return (false);
            }
            XAttribute a = e.Attribute(attribute);
            if (a == null)
            {
                return (false);
            }
            // Only existing attributes change; none is created.
            a.SetValue(value);
            return (true);
        }
    }
}
