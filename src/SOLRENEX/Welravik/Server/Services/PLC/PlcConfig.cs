/*
 * Turns the PLC service's XML section into connection settings and a flat list of typed variable
 * descriptions. Variables are found by walking the "variables" element recursively. Group, box and
 * section elements extend the name prefix, and only group elements change the group kind. Any
 * element whose local name appears in the type map becomes an IntVarCfg, BoolVarCfg, DoubleVarCfg
 * or IntArrayVarCfg. Each variable reads its attributes lazily through XConfig, and its writeable
 * and refresh flags come from the enclosing group kind combined with its own mode attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Server.Services.PLC
{
    public class PlcConfig : ServiceConfig
    {
        /// <summary>
        /// Base for one variable element; prefix and group are fixed at construction by
        /// EnumerateVariables, while every other value is re-read from the element on each property
        /// access.
        /// </summary>
        public class VariableConfig : XConfig
        {
            /// <summary>
            /// Raw mode attribute, or an empty string when absent, so the IndexOf checks below
            /// never see null.
            /// </summary>
            protected string mode;
            protected string prefix;
            /// <summary>
            /// Type attribute of the nearest enclosing group element; it is null when that
            /// attribute is missing and empty for variables outside any group.
            /// </summary>
            protected string group;

            public string Name { get { return GetName(); } }

            /// <summary>
            /// The element's own local name, such as "plcbool" or "plcdouble", which is also the
            /// key that chose this config class.
            /// </summary>
            public string Type { get { return Root.Name.LocalName; } }

            public bool Writeable { get { return GetControlFlag(); } }

            public bool AutoRefresh { get { return GetRefreshFlag(); } }

            public VariableConfig(XElement root, string prefix, string group)
                : base(root)
            {
                this.group = group;
                this.prefix = prefix;
                mode = ReadAttributeDef<string>("mode", String.Empty);
            }

            /// <summary>
            /// True when the variable sits in a "controls" group or its mode contains 'w'. For
            /// example, mode "rw" inside a "states" group gives true, and mode "r" inside a
            /// "states" group gives false.
            /// </summary>
            protected bool GetControlFlag()
            {
                bool flag = true;
                bool state = group == "controls";

                if (mode.IndexOf('w') >= 0)
                    state |= flag;

                return state;
            }

            /// <summary>
            /// True when the variable sits in a "states" group or its mode contains 'r'. For
            /// example, mode "w" inside a "controls" group gives false.
            /// </summary>
            protected bool GetRefreshFlag()
            {
                bool flag = true;
                bool state = group == "states";

                if (mode.IndexOf('r') >= 0)
                    state |= flag;

                return state;
            }

            /// <summary>
            /// Takes the part of addr before the first dot: "12.3" gives 12, and "12" also gives
            /// 12. A non-numeric part makes int.Parse throw on each read.
            /// </summary>
            protected int GetAddress()
            {
                string addr = ReadAttribute<string>("addr");
                string[] parts = addr.Split('.');
                int value = int.Parse(parts[0]);
                return value;
            }

            /// <summary>
            /// Takes the part of addr after the first dot: "12.3" gives 3. An addr without a dot
            /// throws IndexOutOfRangeException because parts has only one entry.
            /// </summary>
            protected int GetBit()
            {
                string addr = ReadAttribute<string>("addr");
                string[] parts = addr.Split('.');
                int value = int.Parse(parts[1]);
                return value;
            }

            /// <summary>
            /// The full name is the name attribute joined to the prefix of enclosing group, box and
            /// section names through Names.Combine.
            /// </summary>
            private string GetName()
            {
                string nm = ReadAttribute<string>("name");
                return Names.Combine(prefix, nm);
            }
        }

        public class IntVarCfg : VariableConfig
        {
            public int Address { get { return GetAddress(); } }

            public int Min { get { return ReadAttribute<int>("min"); } }

            public int Max { get { return ReadAttribute<int>("max"); } }

            /// <summary>
            /// Falls back to 10 when the safe attribute is absent.
            /// </summary>
            public int Safe { get { return ReadAttributeDef<int>("safe", 10); } }

            public IntVarCfg(XElement root, string prefix, string group) : base(root, prefix, group) { }
        }

        public class BoolVarCfg : VariableConfig
        {
            public int Address { get { return GetAddress(); } }

            public int Bit { get { return GetBit(); } }

            public BoolVarCfg(XElement root, string prefix, string group) : base(root, prefix, group) { }
        }

        public class DoubleVarCfg : VariableConfig
        {
            //Name variable
            public string Var { get { return GetVarName(); } }

            /// <summary>
            /// Defaults to 1; Mul below reads the same attribute independently.
            /// </summary>
            public int Divide { get { return ReadAttributeDef<int>("divide", 1); } }

            public double Mul { get { return ReadMultiplicator(1); } }

            public DoubleVarCfg(XElement root, string prefix, string group) : base(root, prefix, group) { }

            private string GetVarName()
            {
                string name = ReadAttribute<string>("var");
                return name;
            }

            /// <summary>
            /// A divide attribute takes precedence over mul. For example, divide="4" yields 0.25,
            /// and with no divide the mul attribute or 1.0 is used. Because the division is done in
            /// double, divide="0" gives positive infinity rather than an exception.
            /// </summary>
            private double ReadMultiplicator(double def)
            {
                if (ExistAttr("divide"))
                    return 1.0 / ReadAttribute<int>("divide");
                else
                    return ReadAttributeDef<double>("mul", 1.0);
            }
        }

        public class IntArrayVarCfg : VariableConfig
        {
            //Name variable
            public string Var { get { return GetVarName(); } }

            /// <summary>
            /// This resolves to the colon-based GetAddress declared in this class, not the
            /// dot-based base version.
            /// </summary>
            public int Address { get { return GetAddress(); } }

            public int Length { get { return GetLength(); } }

            public IntArrayVarCfg(XElement root, string prefix, string group)
                : base(root, prefix, group)
            {
            }

            private string GetVarName()
            {
                string name = ReadAttribute<string>("var");
                return name;
            }

            /// <summary>
            /// Hides the base method for this class: addr has the form "start:length", so "100:8"
            /// gives 100.
            /// </summary>
            protected new int GetAddress()
            {
                string addr = ReadAttribute<string>("addr");
                string[] parts = addr.Split(':');
                int value = int.Parse(parts[0]);
                return value;
            }

            /// <summary>
            /// Second part of the same "start:length" addr: "100:8" gives 8. An addr without a
            /// colon throws.
            /// </summary>
            private int GetLength()
            {
                string addr = ReadAttribute<string>("addr");
                string[] parts = addr.Split(':');
                int value = int.Parse(parts[1]);
                return value;
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the XML on every access, so callers should keep the result
        /// rather than reading this property repeatedly.
        /// </summary>
        public PlcConfig.VariableConfig[] Variables { get { return ReadVariables(); } }
        public IPAddress PlcAddress { get { return GetPlcAddress(); } }
        public IPAddress PcAddress { get { return GetPcAddress(); } }
        public int Port { get { return ReadAttribute<int>("plc", "port"); } }
        /// <summary>
        /// Type name used for the fake PLC when the fake attribute is absent.
        /// </summary>
        public string FakePLC { get { return ReadAttributeDef<string>("fake", "SOLRENEX.Welravik.Server.Services.PLC.Fake.FakePLC"); } }

        public PlcConfig(XElement root) : base(root) { }

        private IPAddress GetPlcAddress()
        {
            return IPAddress.Parse(ReadAttribute<string>("plc", "address"));
        }

        private IPAddress GetPcAddress()
        {
            return IPAddress.Parse(ReadAttribute<string>("pc", "address"));
        }

        private int GetPort()
        {
            return ReadAttribute<int>("plc", "port");
        }

        /// <summary>
        /// Requires a "variables" child element. Without one, variablesRoot is null and the call to
        /// root.Elements() throws NullReferenceException.
        /// </summary>
        private VariableConfig[] ReadVariables()
        {
            List<PlcConfig.VariableConfig> list = new List<VariableConfig>();
            XElement variablesRoot = this.Root.Element("variables");
            EnumerateVariables(variablesRoot, "", "", list);
            return list.ToArray();
        }

        /// <summary>
        /// Depth-first walk that appends variables in document order. For example, &lt;group
        /// type="controls" name="Pump"&gt;&lt;box name="Main"&gt;&lt;plcbool name="On"
        /// addr="5.2"/&gt;&lt;/box&gt;&lt;/group&gt; yields a BoolVarCfg whose prefix combines
        /// "Pump" and "Main", whose group is "controls" so Writeable is true, and whose Address is
        /// 5 and Bit is 2.
        /// </summary>
        private void EnumerateVariables(XElement root, string prefix, string group, List<PlcConfig.VariableConfig> list)
        {
            //Control types and their related configurations
            Dictionary<string, Type> typesMap = new Dictionary<string, Type>() 
            {
                {"intinput", typeof(IntVarCfg)},
                {"plcbool", typeof(BoolVarCfg)},
                {"plcint", typeof(IntVarCfg)},
                {"plcuint", typeof(IntVarCfg)},
                {"plclong", typeof(IntVarCfg)},
                {"light", typeof(IntVarCfg)},
                {"cal-light", typeof(IntVarCfg)},
                {"switchlight", typeof(IntVarCfg)},
                {"plcdouble", typeof(DoubleVarCfg)},
                {"plcarray", typeof(IntArrayVarCfg)},
            };

            // group, box and section are not keys of the map, so a container element never also
            // becomes a variable.
            string[] knownTypesNames = typesMap.Keys.ToArray<string>();

            foreach (XElement node in root.Elements())
            {
                //Section group
                if (node.CompareName("group"))
                {
                    // A nested group replaces the inherited group kind with its own type
                    // attribute, while its name still extends the prefix.
                    string type = (string)node.Attribute("type");
                    string name = (string)node.Attribute("name");
                    string grp = Names.Combine(prefix, name);
                    EnumerateVariables(node, grp, type, list);
                }

                //Section box
                if (node.CompareName("box"))
                {
                    string name = (string)node.Attribute("name");
                    string grp = Names.Combine(prefix, name);
                    EnumerateVariables(node, grp, group, list);
                }

                //Section
                if (node.CompareName("section"))
                {
                    string name = (string)node.Attribute("name");
                    string grp = Names.Combine(prefix, name);
                    EnumerateVariables(node, grp, group, list);
                }

                string nodeName = node.Name.LocalName;

                if (knownTypesNames.Contains(nodeName))
                {
                    // Each mapped type must have a public constructor taking (XElement, string,
                    // string), otherwise Activator throws for that element.
                    PlcConfig.VariableConfig cfg = (PlcConfig.VariableConfig)Activator.CreateInstance(typesMap[nodeName], node, prefix, group);
                    list.Add(cfg);
                }
            }
        }
    }
}
