/*
 * Reads a store service's XML configuration: an integer address and length that default to zero,
 * and a flat list of variables gathered from a nested "variables" element. Nested group, box and
 * section elements add their "name" attribute to a path prefix through Names.Combine, and "from"
 * elements add their "source" attribute. Each var element then becomes a Variable that joins that
 * prefix with its own name. Reading Variables walks the XML again each time.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Server.Services.DFStore
{
    public class DFStoreConfig : ServiceConfig
    {
        public DFStoreConfig(XElement root)
            : base(root)
        {
        }

        public int Address
        {
            get { return ReadAttributeDef<int>("addr", 0); }
        }

        public int Length
        {
            get { return ReadAttributeDef<int>("length", 0); }
        }

        public Variable[] Variables
        {
            get { return ReadVars(); }
        }

        private Variable[] ReadVars()
        {
            List<Variable> list = new List<Variable>();
            XElement vars = Root.Element("variables");
            // The walk starts with an empty prefix, so vars placed directly under "variables" get
            // only their own name combined onto it.
            EnumerateVars(vars, "", list);

            return list.ToArray();
        }

        private void EnumerateVars(XElement root, string prefix, List<Variable> list)
        {
            // Elements with any other name are skipped together with their children. group and
            // from are matched by exact XName, while box, section and var are matched through
            // CompareName.
            foreach (var element in root.Elements())
            {
                // Nesting builds the prefix outer first: a var "t" in group "a" inside section "b"
                // gets prefix Combine(Combine("", "b"), "a") and Name Combine(prefix, "t").
                if (element.Name == "group")
                {
                    string name = (string)element.Attribute("name");
                    string current = Names.Combine(prefix, name);
                    EnumerateVars(element, current, list);
                    continue;
                }
                if (element.Name == "from")
                {
                    string source = (string)element.Attribute("source");
                    string current = Names.Combine(prefix, source);
                    EnumerateVars(element, current, list);
                    continue;
                }
                if (element.CompareName("box"))
                {
                    string name = (string)element.Attribute("name");
                    string current = Names.Combine(prefix, name);
                    EnumerateVars(element, current, list);
                    continue;
                }
                if (element.CompareName("section"))
                {
                    string name = (string)element.Attribute("name");
                    string current = Names.Combine(prefix, name);
                    EnumerateVars(element, current, list);
                    continue;
                }
                if (element.CompareName("var"))
                {
                    list.Add(new Variable(element, prefix));
                    continue;
                }
            }
        }

        public class Variable : XConfig
        {
            public Variable(XElement root, string prefix)
                : base(root)
            {
                this.prefix = prefix;
            }

            public string Name
            {
                get { return GetName(); }
            }

            public string Caption
            {
                // An absent "column" attribute gives an empty caption, and the store service then
                // uses the property name instead.
                get { return ReadAttributeDef("column", string.Empty); }
            }

            private string GetName()
            {
                string name = ReadAttribute<string>("name");
                return Names.Combine(prefix, name);
            }

            private string prefix;
        }
    }
}
