/*
 * Byte7ServiceConfig reads a Byte7 service's settings from its XML element: port, address and baud
 * rate through ReadValue, the fake setting as an attribute, and the list of variables. Variables
 * walks the "variables" element depth-first, recursing into group, box and section containers and
 * collecting every var element in document order. Each var becomes a typed config object chosen by
 * its type attribute, and it carries the names of its enclosing containers as a prefix. Property
 * values are read from the XML on every access rather than cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRENEX.Utils;
using System.Xml.Linq;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Server.Services.Byte7
{
    public class Byte7ServiceConfig : SOLRENEX.ServiceModel.MsgBus.Server.ServiceConfig
    {
        public string Port
        {
            get { return this.ReadValue<string>("port"); }
        }
        public int Address
        {
            get { return this.ReadValue<int>("address"); }
        }
        public int Baudrate
        {
            get { return this.ReadValue<int>("baudrate"); }
        }
        public string FakeType
        {
            get { return this.ReadAttribute<string>("fake"); }
        }

        /// <summary>
        /// Parses the XML again and returns a new array on every read.
        /// </summary>
        public VariableConfig[] Variables
        {
            get { return this.ReadVariables(); }
        }

        public Byte7ServiceConfig(XElement root)
            : base(root)
        {
        }

        private VariableConfig[] ReadVariables()
        {
            List<VariableConfig> list = new List<VariableConfig>();
            XElement vars = this.Root.Element("variables");
            this.EnumerateVariables(vars, "", list);
            return list.ToArray();
        }

        /// <summary>
        /// Recurses once per container level, extending the prefix by that container's name
        /// attribute. Elements named anything other than a container or var are skipped.
        /// </summary>
        private void EnumerateVariables(XElement root, string prefix, List<VariableConfig> list)
        {
            // Maps the type attribute to the config class. Several sensor kinds share
            // Sensor10bConfig, so they all read the same opcode, divide and period attributes.
            Dictionary<string, Type> dict = new Dictionary<string, Type>();
            dict.Add("light", typeof(LightConfig));
            dict.Add("probe", typeof(Sensor10bConfig));
            dict.Add("probe16", typeof(Sensor16bConfig));
            dict.Add("flagprobe", typeof(Sensor10bConfig));
            dict.Add("lightprobe", typeof(Sensor10bConfig));
            dict.Add("setter", typeof(Sensor10bConfig));
            
            string[] varsname = new string[] { "var" };

            XElement[] elements = root.Elements().ToArray();

            foreach (XElement e in elements)
            {
                if (e.CompareName("group"))
                {
                    string name = (string)e.Attribute("name");
                    string pref = Names.Combine(prefix, name);
                    this.EnumerateVariables(e, pref,list);
                }
                if (e.CompareName("box"))
                {
                    string name = (string)e.Attribute("name");
                    string pref = Names.Combine(prefix, name);
                    this.EnumerateVariables(e, pref, list);
                }
                if (e.CompareName("section"))
                {
                    string name = (string)e.Attribute("name");
                    string pref = Names.Combine(prefix, name);
                    this.EnumerateVariables(e, pref, list);
                }
                string xname = e.Name.LocalName;
                if(varsname.Contains(xname))
                {
                    string stype = (string)e.Attribute("type");
                    // A var whose type is not in the table stops the whole parse with an
                    // exception. A var with no type attribute gives a null key, which
                    // Dictionary.ContainsKey rejects with ArgumentNullException.
                    if (!dict.ContainsKey(stype)) throw new Exception(string.Format("Unknown typ:{0}", stype));
                    // Reflection needs each mapped class to have a public (XElement, string)
                    // constructor. The prefix passed in is the containing path only, without the
                    // var's own name.
                    VariableConfig vc = (VariableConfig)Activator.CreateInstance(dict[stype],new object[]{e,prefix});
                    list.Add(vc);
                }
            }
        }

        public class VariableConfig : XConfig
        {
            string prefix;

            /// <summary>
            /// For a var named t inside group a, this is Names.Combine("a", "t"); at top level the
            /// prefix is the empty string.
            /// </summary>
            public string Name { get { return Names.Combine(prefix, this.ReadAttribute<string>("name")); } }
            public string Type { get { return this.ReadAttribute<string>("type"); } }
            public int Address { get { return this.ReadAttribute<int>("address"); } }
            public string Caption { get { return this.ReadAttribute<string>("caption"); } }
            public VariableConfig(XElement root, string prefix)
                : base(root)
            {
                this.prefix = prefix;
            }
        }
        public class LightConfig : VariableConfig
        {
            public int Channel { get { return this.ReadAttribute<int>("channel"); } }
            public LightConfig(XElement root,string prefix) : base(root,prefix)
            {
            }
        }
        public class Sensor10bConfig : VariableConfig
        {
            public TimeSpan Period { get { return this.ReadAttributeTimeSpan("period"); } }
            /// <summary>
            /// The opcode attribute is hexadecimal; for example, "1A" gives 26.
            /// </summary>
            public int Opcode { get { return Convert.ToInt32(this.ReadAttribute<string>("opcode"), 16); } }
            public float Divide { get { return this.ReadAttribute<float>("divide"); } }

            public Sensor10bConfig(XElement root,string prefix) : base(root,prefix)
            {
            }
        }
        public class Sensor16bConfig : VariableConfig
        {
            public int OpH { get { return this.ReadOpH(); } }
            public int OpL { get { return this.ReadOpL(); } }
            public int DecimalPoint { get { return this.ReadAttribute<int>("dp"); } }
            public float Divide { get { return this.ReadAttribute<float>("divide"); } }

            public Sensor16bConfig(XElement root, string prefix) : base(root, prefix)
            {
            }
            /// <summary>
            /// The opcode attribute holds two hex values split on comma or semicolon; for example,
            /// "10;11" gives OpH 16 and OpL 17. A value with no separator makes ReadOpL fail with
            /// an index error.
            /// </summary>
            public int ReadOpH() { 
                string text = this.ReadAttribute<string>("opcode"); 
                string [] args = text.Split(',',';');
                return Convert.ToInt32(args[0], 16);
            }
            public int ReadOpL(){
                string text = this.ReadAttribute<string>("opcode"); 
                string [] args = text.Split(',',';');
                return Convert.ToInt32(args[1], 16);
            }
        }
    }
}
