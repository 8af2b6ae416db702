/*
 * Device channel for the packet protocol. Query turns a Command into a Packet and sends it through
 * the base channel's Query. The reply's bytes are wrapped in a new Command positioned at the
 * start. If a WaitException escapes that exchange, the same bytes are resent after one second, for
 * up to REPEAT attempts in total. The PingDevice override sends "PG" and checks the reply status.
 * NetInfo is a plain holder of device identity fields.
 */
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;

namespace SOLRENEX.Hardware.SimplePacket
{
    public class NetInfo
    {
        public string Name;
        public string Version;
        public string Serial;
        public System.Net.IPAddress Address;
        public bool Busy;
    }



    public class SimplePacketChannel : DeviceChannel<Packet>
    {
        private static ILogger logger = Logger.GetLogger<SimplePacketChannel>();

        readonly TimeSpan DEF_TIMEOUT = TimeSpan.FromSeconds(2);

        public NetInfo Info { get; protected set; }

        /// <summary>
        /// Total attempts per query, so at most nine one-second pauses come before the final
        /// failure.
        /// </summary>
        private const int REPEAT = 10;

        public SimplePacketChannel(IDetector<Packet> detector)
            : base(detector)
        {

        }
        protected override void PingDevice()
        {

            Command cmd = new Command();
            cmd.PutCommand("PG");
            Command resp = Query(cmd);
            resp.CheckOK("PG");
        }

        protected Command Query(Command cmd)
        {

            // repeat counts attempts before each try; the tenth WaitException throws "Command
            // maximum repeats (10)".
            int repeat = 0;
            while (true)
            {
                try
                {
                    repeat++;
                    // ToPacket copies the same buffer on each attempt, so a retry carries the
                    // original sequence number.
                    Command ans = new Command(Query(cmd.ToPacket()).Data);
                    ans.CheckWait();
                    return ans;
                }
                catch (WaitException)
                {
                    if (repeat >= REPEAT)
                    {
                        throw new Exception(string.Format("Command maximum repeats ({0})", repeat));
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Same retry loop as the overload above, with the timeout passed on to the base Query.
        /// </summary>
        protected Command Query(Command cmd, TimeSpan timeout)
        {
            int repeat = 0;
            while (true)
            {
                try
                {
                    repeat++;
                    Command ans = new Command(Query(cmd.ToPacket(),timeout).Data);
                    ans.CheckWait();
                    return ans;
                }
                catch (WaitException)
                {
                    if (repeat >= REPEAT)
                    {
                        throw new Exception(string.Format("Command maximum repeats ({0})", repeat));
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

    }
}
