/*
 * Describes one command from a device definition file and checks outgoing Command messages against
 * it: Verify compares the message's data count and each value's runtime type with the ordered
 * Params list, and throws on the first mismatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Hardware.Fmtp
{
    public class CommandDef
    {
        public int ID { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }

        public List<Param> Params { get; private set; }
        public List<int> Return { get; private set; }

        public CommandDef(int ID, string Name, string Description, List<Param> Params, List<int> Return)
        {
            this.ID = ID;
            this.Name = Name;
            this.Description = Description;
            this.Params = Params;
            this.Return = Return;
        }

        /// <summary>
        /// An empty Params list turns off both checks, so any data passes. Types must match
        /// exactly: a boxed int given for an INT16 parameter fails even if the value fits.
        /// </summary>
        public void Verify(Command message)
        {
            if (this.Params.Count != 0 && message.Data.Length != this.Params.Count)
                throw new Exception(string.Format("[CommandID: {0}] Wrong parameters count (Expect: {1}, Actual: {2})", message.CommandID, this.Params.Count, message.Data.Length));

            for (int i = 0; i < this.Params.Count; i++)
            {
                if (message.Data[i].GetType() != this.Params[i].Type)
                    throw new Exception(string.Format("[CommandID: {0}] Wrong data type in {1} parameter (Expect: {2}, Actual: {3})", message.CommandID, this.Params[i].Name, this.Params[i].Type.Name, message.Data[i].GetType().Name));
            }
        }
    }
}
