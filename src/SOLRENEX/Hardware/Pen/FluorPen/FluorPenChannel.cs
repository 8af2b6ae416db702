/*
 * Typed front end for a FluorPen. Each public method builds the matching Command, runs it through
 * the base Query and casts element 0 of Answer to the expected type, so a reply of another type
 * surfaces as an InvalidCastException. PingDevice, the base-class hook overridden here, checks the
 * pen's identity, refreshes Busy and fetches the version once.
 */
using System;
using SOLRENEX;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Hardware.Common;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Pen.FluorPen
{
    public class FluorPenChannel : DeviceChannel<Command> 
    {
        /// <summary>
        /// Starts false and is set from the WH reply on every ping.
        /// </summary>
        public Prop<bool> Busy { get; private set; }
        /* *******************                 *******************

                          [Construct]
        
         * ******************                  ******************/
        public string Version { get; protected set; }
        public FluorPenChannel(PenDetector detector)
            : base(detector)
        {
            Busy = new Prop<bool>("Busy", false);            
        }

        /* *******************                 *******************

                          [Command]
        
         * ******************                  ******************/

        public string WH()
        {
            var cmd = new CommandWH();
            return (string)Query(cmd).Answer[0];
        }

        public string VE()
        {
            var cmd = new CommandVE();
            return (string)Query(cmd).Answer[0];
        }

        public byte[] MR(int from, int to) 
        {
            var cmd = new CommandMR(from, to);
            return (byte[]) Query(cmd).Answer[0];
        }

        public byte[] DI() 
        {
            var cmd = new CommandDI();
            return (byte[])Query(cmd).Answer[0];
        }

        /// <summary>
        /// ME and RP return nothing, because no answer is read from their commands.
        /// </summary>
        public void ME() 
        {
            var cmd = new CommandME();
            Query(cmd);
        }

        public int MS() 
        {
            var cmd = new CommandMS();
            return (int)Query(cmd).Answer[0];
        }

        public int MC() 
        {
            CommandMC cmd = new CommandMC();
            return (int)Query(cmd).Answer[0];
        }
        public int ML() 
        {
            var cmd = new CommandML();
            return (int)Query(cmd).Answer[0];
        }

        public Protocol[] GP() 
        {
            var cmd = new CommandGP();
            return (Protocol[]) Query(cmd).Answer[0];
        }

        public void RP(Protocol protocol)
        {
            var cmd = new CommandRP(protocol);
            Query(cmd);
        }

        /* *******************                 *******************

                      [Private methods]
        
         * ******************                  ******************/       
        protected override void PingDevice()
        {            
            // The WH reply is lower-cased, so any casing of "fluorpen" matches. A reply without it
            // throws and fails the ping. A reply containing "busy" sets Busy true; any other reply
            // sets it false.
            string answer = WH().ToLower();
            if (answer.IndexOf("fluorpen") < 0)
                throw new Exception("Wrong name");                

            bool busy = answer.IndexOf("busy") >= 0;
            Busy.Set(busy);
            // VE is queried only while Version is null or empty, so after the first successful
            // ping no more version queries are sent.
            if (string.IsNullOrEmpty(Version))
            {
                Version = VE();
            }
        }

       
    }
}
