/*
 * Reads the monitor section of the XML configuration: an optional info block of device lines and a
 * tree of rule elements. Rules are gathered by walking nested from, section, group and box
 * elements, each adding an attribute to a name prefix through Names.Combine. Each rule element
 * becomes a nested Rule view that resolves its property names against that prefix and picks its
 * detector kind from which attributes parse. Both public properties rebuild their result from the
 * XML on every read.
 */
using SOLRENEX.Utils;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public class MonitorConfig : ServiceConfig
    {
        public Rule[] Rules 
        {
            get { return ReadRules(); }
        }

        public string[] DeviceInfo 
        {
            get { return GetDeviceInfo(); }
        }

        public MonitorConfig(XElement root)
            :base(root)
        {
        }

        private string GetDeviceName()
        {
           return new DeviceConfig(Root.Document.Root.Element("device")).Name;
        }

        private string[] GetDeviceInfo()
        {
            
            // Casting a missing element to string gives null, so a missing or empty info element
            // yields an empty array.
            var info = (string)Root.Element("info");
            if (string.IsNullOrEmpty(info))
                return new string[] { };
            // Each character of Environment.NewLine splits separately and empty entries are
            // dropped, so on Windows two lines separated by a blank line give two entries.
            return info.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        private Rule[] ReadRules()
        {
            List<Rule> list = new List<Rule>();
            var root = Root.Element("rules");
            EnumerateRules(root, "",  list);
            return list.ToArray();
        }

        /// <summary>
        /// Recurses depth first, so rules come out in document order. Containers extend the prefix
        /// for everything inside them: from uses its source attribute, while section, group and box
        /// use name. Rule elements are taken with the current prefix and not descended into; any
        /// other element is skipped with its whole subtree. Example: rules, then section name a,
        /// then group name b, then rule name c gives a Rule whose prefix is Combine(Combine of
        /// empty and a, b).
        /// </summary>
        private void EnumerateRules(XElement root,string prefix, List<Rule> list)
        {
           
            foreach(var item in root.Elements())
            {

                if (item.CompareName("from"))
                {

                    string sorc = (string)item.Attribute("source");
                    string txt = Names.Combine(prefix, sorc);

                    EnumerateRules(item, txt, list);
                }

                if (item.CompareName("section"))
                {

                  string nam =  (string)item.Attribute("name");
                  string txt =  Names.Combine(prefix,nam);

                    EnumerateRules(item, txt, list);
                }
                 if (item.CompareName("group"))
                {

                  string nam =  (string)item.Attribute("name");
                  string txt =  Names.Combine(prefix,nam);

                    EnumerateRules(item, txt, list);
                }

                 if (item.CompareName("box"))
                 {

                     string nam = (string)item.Attribute("name");
                     string txt = Names.Combine(prefix, nam);

                     EnumerateRules(item, txt, list);
                 }
            
                 if (item.CompareName("rule"))
                {

                    list.Add(new Rule(item,prefix));
                }

                
            }
        }

      


        /// <summary>
        /// Inside MonitorConfig this nested class hides the settings Rule type of the same
        /// namespace, which is why callers write MonitorConfig.Rule. Every property reads its
        /// attribute on demand, and the optional ones default to an empty string.
        /// </summary>
        public class Rule : XConfig
        {
            private string prefix;

            public string VarName
            {
                get { return GetVarName(); }
            }
            public string Type
            {
                get { return ReadAttribute<string>("type"); }
            }
            public string Caption
            {
                get { return ReadAttributeDef<string>("caption", string.Empty); }
            }
            public string Message
            {
                get { return ReadAttributeDef<string>("message", string.Empty);  }
            }
            public string Level
            {
                get { return ReadAttributeDef<string>("level", string.Empty); }
            }
            public string Time
            {
                get { return ReadAttributeDef<string>("time", string.Empty); }
            }
            public string Min
            {
                get { return ReadAttributeDef<string>("min", string.Empty); }
            }
            public string Max
            {
                get { return ReadAttributeDef<string>("max", string.Empty); }
            }
            public RuleType RuleType
            {
                get { return GetRuleType(); }
            }
            public string WMessage
            {
                get { return ReadAttributeDef<string>("wmessage", string.Empty); }
            }
            public string EMessage
            {
                get { return ReadAttributeDef<string>("emessage", string.Empty); }
            }

            /// <summary>
            /// EName and WName give the error and warning property names of a state rule, each
            /// joined to the same prefix as VarName.
            /// </summary>
            public string EName
            {
                get { return GetEName(); }
            }
            public string WName
            {
                get { return GetWName(); }
            }

            public Rule(XElement root,string prefix)
                : base(root)
            {
                this.prefix = prefix;
            }

            private string GetVarName()
            {
                string name = ReadAttributeDef<string>("name", string.Empty);
                return Names.Combine(prefix, name);
            }

            private string GetWName()
            {
                string name = ReadAttributeDef<string>("wname", string.Empty);
                return Names.Combine(prefix, name);
            }

            private string GetEName()
            {
                string name = ReadAttributeDef<string>("ename", string.Empty);
                return Names.Combine(prefix, name);
            }

            /// <summary>
            /// Checks run in a fixed order and the first match wins, so type state always gives
            /// State, and a rule with both level and min gives Bool or BoolTime. Examples: level
            /// true with time 00:05:00 gives BoolTime; level false with no time gives Bool; only
            /// max 80 gives Level. A rule matching none throws.
            /// </summary>
            private RuleType GetRuleType()
            {
                if (IsStateRule()) return RuleType.State;
                if (IsBoolRule()) return RuleType.Bool;
                if (IsBoolTimeRule()) return RuleType.BoolTime;
                if (IsLevelRule()) return RuleType.Level;

                throw new Exception("Unknown Rule");
            }

            private bool IsStateRule()
            {
                return Type == "state";
            }
            /// <summary>
            /// Bool needs a level that parses as a boolean and a time that does not parse as a
            /// TimeSpan; the empty default of a missing time never parses.
            /// </summary>
            private bool IsBoolRule()
            {
                bool temp;
                bool res = Boolean.TryParse(Level, out temp);
                TimeSpan span;
                bool res2 = TimeSpan.TryParse(Time, out span);
                return res && !res2;
            }

            private bool IsBoolTimeRule()
            {
                bool temp;
                bool res = Boolean.TryParse(Level, out temp);
                TimeSpan span;
                bool res2 =  TimeSpan.TryParse(Time, out span);
                return res && res2;
            }

            private bool IsLevelRule()
            {
                int min, max;
                bool res1 =  int.TryParse(Min,out min);
                bool res2 = int.TryParse(Max, out max);
                // One parsable bound is enough; the other may be missing.
                return res2||res1;
            }
        }
    }

}
