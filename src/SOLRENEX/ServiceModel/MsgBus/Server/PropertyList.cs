/*
 * Stores properties by name, matched without regard to case, each with a visibility flag. It
 * forwards every property's change as one OnChange event that carries the name and visibility the
 * property was registered with. Insert also registers the property's sub-properties, recursively.
 */
using System;
using System.Collections.Generic;

using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel.MsgBus.Server
{
    //----------------------------------------------
    //----------------------------------------------
    public class PropertyList : IEnumerable<PropertyList.Data>
    {
        private static readonly ILogger logger = Logger.GetLogger<PropertyList>();

        //---------------------------------------------------
        //---------------------------------------------------
        public class Data
        {
            /// <summary>
            /// Data is one registration; the same Property can sit in several Data entries under
            /// different names.
            /// </summary>
            public Property Prop;
            public bool Visible;
            public String Name;
        }

        //-----------------------------------------
        //-----------------------------------------
        public event ChangeEvent OnChange;
        public delegate void ChangeEvent(Property prop, string name, bool visible);

        //---------------------------------------------------
        //---------------------------------------------------
        private Dictionary<string, Data> propList = new Dictionary<string, Data>(StringComparer.OrdinalIgnoreCase);

        public Property this[string name]
        {
            get
            {
                return Get(name);
            }
        }

        /// <summary>
        /// Throws ErrorException with INVALID_PROPERTY_NAME for an unknown name, which the server
        /// sends back as an error reply; TryGet returns null instead.
        /// </summary>
        public Property Get(string name)
        {
            if (!propList.ContainsKey(name))
            {
                throw new ErrorException(ErrorCode.INVALID_PROPERTY_NAME, string.Format("Unknown property: " + name));
            }

            return propList[name].Prop;
        }

        public Property TryGet(string name)
        {
            if (!propList.ContainsKey(name))
            {
                return null;
            }

            return propList[name].Prop;
        }

        public Prop<T> TryGet<T>(string name)
        {
            return (Prop<T>)TryGet(name);
        }

        public void Insert(Property prop, string name, bool visible)
        {
            // A repeated name replaces the entry, but the handler added below for the earlier
            // registration stays attached to its property.
            propList[name] = new Data() { Prop = prop, Visible = visible, Name = name };

            // The lambda captures this registration's name and visibility, so a property inserted
            // under two names raises OnChange once for each.
            prop.OnChange += (p) =>
            {
                if (OnChange != null)
                {
                    OnChange(prop, name, visible);
                }
            };

            foreach (Property subprop in prop)
            {
                // Sub-property names are appended with no separator, and the parent's visibility
                // is passed down. For example, a sub-property "date" of an entry "temp" is
                // registered as "tempdate".
                Insert(subprop, name + subprop.Name, visible);
            }
        }

        public IEnumerator<Data> GetEnumerator()
        {
            return propList.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
