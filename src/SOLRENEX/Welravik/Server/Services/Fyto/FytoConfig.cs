/*
 * Reads a Fyto service's XML configuration into typed objects. Variables come from three roots
 * (sections, variables, controls), and each is walked recursively by EnumerateVars. Every nested
 * from, box, section or group element adds its name to a prefix, and each var element becomes a
 * Variable carrying that prefix. Derived entries under derived/var are turned into regulator
 * subtypes chosen by their type attribute. Every property reparses the XML on each get and returns
 * a fresh array.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;

using SOLRENEX.ServiceModel.MsgBus.Server;

namespace SOLRENEX.Welravik.Server.Services.Fyto
{
    public class FytoConfig : ServiceConfig
    {
        public bool RunAtStartup { get { return GetRunAtStartup(); } }
        public Variable[] ProgramVars { get { return ReadProgramVars(); } }
        public Variable[] Vars { get { return ReadVars(); } }
        public Variable[] Controls { get { return ReadControls(); } }
        /// <summary>
        /// Throws on the first entry with an unknown type, so one bad entry fails the whole read.
        /// </summary>
        public Derived[] DerivedVars { get { return ReadDerivedVars(); } }
        /// <summary>
        /// Falls back to "StandBy" when settings/standby is absent.
        /// </summary>
        public string StandByName { get { return ReadValueDef<string>("settings/standby", "StandBy"); } }
        public FytoConfig(XElement root)
            : base(root)
        {
        }

        /// <summary>
        /// Each derived/var element is first read as a plain Derived so its type attribute can be
        /// checked, then recast to the matching subclass over the same element.
        /// </summary>
        public Derived[] ReadDerivedVars()
        {
            List<Derived> derived = new List<Derived>();
            foreach (var dv in GetSections<Derived>("derived/var"))
            {
                switch (dv.Type)
                {
                    case "pid":
                        derived.Add(dv.CastTo<PidRegulator>());
                        break;
                    // LightLedRegulator inherits from PidRegulator, so it also carries input,
                    // output, min, max and the three gains.
                    case "light-led":
                        derived.Add(dv.CastTo<LightLedRegulator>());
                        break;
                    case "light-led-ex":
                        derived.Add(dv.CastTo<LightLedRegulatorEx>());
                        break;
                    default:
                        throw new Exception(String.Format("Unknown type:{0}", dv.Type));
                }
            }
            return derived.ToArray();
        }

        private bool GetRunAtStartup()
        {
            // Defaults to true when settings/run is absent, so the service starts unless the
            // setting turns it off.
            return ReadValueDef<bool>("settings/run", true);
        }

        /// <summary>
        /// Returns an empty array, not null, when there is no sections element.
        /// </summary>
        private Variable[] ReadVars()
        {
            List<Variable> list = new List<Variable>();
            var sections = Root.Element("sections");
            if (sections != null) {
                EnumerateVars(sections, "", list);
            }
            return list.ToArray();
        }

        private Variable[] ReadProgramVars()
        {
            List<Variable> list = new List<Variable>();
            var sections = Root.Element("variables");
            if (sections != null) {
                EnumerateVars(sections, "", list);
            }
            return list.ToArray();
        }

        private Variable[] ReadControls()
        {
            List<Variable> list = new List<Variable>();
            var sections = Root.Element("controls");
            if (sections != null) {
                EnumerateVars(sections, "", list);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Children named anything other than from, box, section, group or var are skipped, along
        /// with everything beneath them.
        /// </summary>
        private void EnumerateVars(XElement root, string prefix, List<Variable> list)
        {
            foreach (var v in root.Elements())
            {
                if (v.CompareName("from"))
                {
                    // The from element takes its prefix part from the source attribute, whereas
                    // box, section and group use name.
                    string name = (string)v.Attribute("source");
                    string childPrefix = Names.Combine(prefix, name);
                    EnumerateVars(v, childPrefix, list);
                }
                if (v.CompareName("box"))
                {
                    string name = (string)v.Attribute("name");
                    // Example: a var named t inside a section named a and a group named b gets
                    // prefix Names.Combine(Names.Combine("", "a"), "b"), and its Name then
                    // combines that prefix with t.
                    string childPrefix = Names.Combine(prefix, name);
                    EnumerateVars(v, childPrefix, list);
                }
                if (v.CompareName("section"))
                {
                    string name = (string)v.Attribute("name");
                    string childPrefix = Names.Combine(prefix, name);
                    EnumerateVars(v, childPrefix, list);
                }
                if (v.CompareName("group"))
                {
                    string name = (string)v.Attribute("name");
                    string childPrefix = Names.Combine(prefix, name);
                    EnumerateVars(v, childPrefix, list);
                }
                // A var is a leaf: its own children are not walked, and it keeps the prefix of its
                // enclosing containers.
                if (v.CompareName("var"))
                {
                    list.Add(new Variable(v, prefix));
                }
            }
        }

        /// <summary>
        /// A var element together with the prefix built from its enclosing containers.
        /// </summary>
        public class Variable : XConfig
        {
            private string prefix;

            public string Name { get { return GetName(); } }
            /// <summary>
            /// Returns an empty string when there is no alias attribute.
            /// </summary>
            public string Alias { get { return ReadAttributeDef<string>("alias", string.Empty); } }
            public Variable(XElement root, string prefix)
                : base(root)
            {
                this.prefix = prefix;

            }
            /// <summary>
            /// Combines the name at read time, so the full name is never stored.
            /// </summary>
            private string GetName()
            {
                string name = ReadAttribute<string>("name");
                return Names.Combine(prefix, name);
            }
        }

        public class Derived : XConfig
        {
            public string Name { get { return ReadAttribute<string>("name"); } }
            public string Type { get { return ReadAttribute<string>("type"); } }
            public Derived(XElement root)
                : base(root)
            {
            }
        }

        public class PidRegulator : Derived
        {
            public string Input { get { return ReadAttribute<string>("input"); } }
            public string Output { get { return ReadAttribute<string>("output"); } }
            public double Min { get { return ReadAttribute<double>("min"); } }
            public double Max { get { return ReadAttribute<double>("max"); } }
            public double Kp { get { return ReadAttribute<double>("kp"); } }
            public double Ki { get { return ReadAttribute<double>("ki"); } }
            public double Kd { get { return ReadAttribute<double>("kd"); } }
            public PidRegulator(XElement root)
                : base(root)
            {

            }
        }

        public class LightLedRegulator : PidRegulator
        {
            public double Limit { get { return ReadAttribute<double>("limit"); } }
            public LightLedRegulator(XElement root)
                : base(root)
            {
            }
        }

        /// <summary>
        /// Derives from Derived rather than PidRegulator, so it has no gains. Its Min and Max are
        /// read as int, not double.
        /// </summary>
        public class LightLedRegulatorEx : Derived
        {
            public string RLight { get { return ReadAttribute<string>("rlight"); } }
            public string Light { get { return ReadAttribute<string>("light"); } }
            public string Emergency { get { return ReadAttribute<string>("emergency"); } }
            public double Limit { get { return ReadAttribute<double>("limit"); } }
            public double K { get { return ReadAttribute<double>("k"); } }
            public int Min { get { return ReadAttribute<int>("min"); } }
            public int Max { get { return ReadAttribute<int>("max"); } }
            public LightLedRegulatorEx(XElement root)
                : base(root)
            {

            }
        }
    }
}
