/*
 * Reads a service's settings from its XML element. It reads the name and a singleton flag that
 * defaults to false, a type name from "classid" falling back to "type", and a device name taken
 * from the parent element's "name" attribute.
 */
using System;
using System.Xml.Linq;

using SOLRENEX.Utils;

namespace SOLRENEX.ServiceModel.MsgBus.Server
{
    public class ServiceConfig : XConfig
    {
        public string Name
        {
            get
            {
                return ReadAttribute<string>("name");
            }
        }
        
        public string TypeName
        {
            get
            {
                return ReadType();
            }
        }

        public string DeviceName
        {
            get
            {
                return ReadDeviceName();
            }
        }

        public bool Singleton
        {
            get { return this.ReadAttributeDef<bool>("singleton", false); }
        }

        //-----------------------------------------------
        public ServiceConfig(XElement root) : base(root)
        {
        }

        //-----------------------------------------------
        protected string ReadDeviceName()
        {
            // Casting a missing XAttribute to string gives null. The element must have a parent,
            // or this throws NullReferenceException.
            return (string)Root.Parent.Attribute("name");
        }

        private string ReadType()
        {
            // "classid" takes priority; if it is missing or empty, "type" is used, and the result
            // is empty when both are absent.
            var name = this.ReadAttributeDef<string>("classid", string.Empty);
            if (string.IsNullOrEmpty(name))
            {
                name = this.ReadAttributeDef<string>("type", string.Empty);
            }
            return name;
        }
    }
}
