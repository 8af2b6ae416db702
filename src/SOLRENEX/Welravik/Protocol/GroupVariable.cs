/*
 * Lets several phase variables be driven as one. GroupVariable is a list of IPhaseVar and is
 * itself an IPhaseVar, so Set passes a single value to every member in list order. GetName gives
 * the group name and GetNames gives the member names in the same order. Members come from a name
 * dictionary, or, when none is given, from FakeVar placeholders that keep only a name and discard
 * any value set on them.
 */
using SOLRENEX.Welravik.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Welravik.Protocol
{
    public class GroupVariable : List<IPhaseVar>, IPhaseVar
    {
        public string GroupName { get; set; }

        public string GroupType { get; set; }

        public string Unit { get; set; }

        public string UnionTag { get; set; }

        /// <summary>
        /// Builds placeholder members only, one FakeVar per name, so setting the group changes
        /// nothing but it still reports the names.
        /// </summary>
        public GroupVariable(string group, string type, string unit, string tag, params string[] names)
        {
            this.GroupName = group;
            this.GroupType = type;
            this.Unit = unit;
            this.UnionTag = tag;
            foreach(var n in names)
            {
                this.Add(new FakeVar(n));
            }
        }

        public GroupVariable(string group, string type, string unit, string tag, string[] names, Dictionary<string, IPhaseVar> all)
        {
            this.GroupName = group;
            this.GroupType = type;
            this.Unit = unit;
            this.UnionTag = tag;
            // Without a dictionary the names become placeholders, as in the first constructor.
            if (all == null) {
                foreach (var n in names)
                {
                    this.Add(new FakeVar(n));
                }
                return;
            }

            foreach (var n in names)
            {
                // An unknown name throws and stops construction. A repeated name adds the same
                // variable twice, so Set reaches it twice.
                if(!all.ContainsKey(n))
                {
                    throw new Exception(string.Format("Varibale name:{0} is not in variable list.", n));
                }
                this.Add(all[n]);
            }
        }

        public void Set(object value)
        {
            foreach (var v in this)
            {
                v.Set(value);
            }
        }

        public string GetName()
        {
            return this.GroupName;
        }

        public string[] GetNames()
        {
            var list = new List<string>();
            foreach (var v in this)
            {
                list.Add(v.GetName());
            }
            return list.ToArray();
        }
    }

    public class FakeVar: IPhaseVar
    {
        string name;

        public FakeVar(string name)
        {
            this.name = name;
        }

        public void Set(object value) { }

        public string GetName()
        {
            return this.name;
        }
    }
}
