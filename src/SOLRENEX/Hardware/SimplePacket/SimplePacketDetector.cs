/*
 * Network discovery for packet devices. Find lists the IPv4 addresses of Ethernet interfaces that
 * are not down, along with their broadcast addresses. When the detector was constructed with
 * IPAddress.Any, it sends an ASCII "PING" datagram to each subnet broadcast on Const.PORT and
 * waits up to ten seconds for a reply. Replies are read and not inspected. Send and receive
 * errors, timeouts included, are caught and ignored. The UDP client is then closed and Find
 * returns null.
 */
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace SOLRENEX.Hardware.SimplePacket
{
    public class SimplePacketDetector : IDetector<Command>
    {
        private static ILogger logger = Logger.GetLogger<SimplePacketDetector>();

        public NetInfo Info { get; protected set; }

        protected IPAddress addr;
        protected object locker = new object();


        public SimplePacketDetector(IPAddress addr)
        {
            this.addr = addr;
        }


        public virtual IChannel<Command> Find()
        {


            // The lock keeps concurrent Find calls from broadcasting at the same time on this
            // detector.
            lock (locker)
            {
                IPAddress limitedBroadcast = IPAddress.Parse("255.255.255.255");
                List<NetworkInfo> addrList = GetNetworkInterfaces();
                byte[] data = Encoding.ASCII.GetBytes("PING");
                UdpClient client = new UdpClient();
                client.EnableBroadcast = true;
                IPEndPoint recvEP = new IPEndPoint(IPAddress.Any, 0);

                if (addr == IPAddress.Any)
                {
                    foreach (var n in addrList)
                    {
                        if (n.Broadcast.Equals(limitedBroadcast))
                            continue;
                        IPEndPoint ep = new IPEndPoint(n.Broadcast, Fluorcam.Const.PORT);
                        try
                        {
                            client.Send(data, data.Length, ep);
                            // The timeout is 10000 ms, so each interface can block Find for up to
                            // ten seconds.
                            client.Client.ReceiveTimeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;
                            byte[] reply = client.Receive(ref recvEP);
                        }
                        catch (System.Exception)
                        {

                        }
                    }

                    IPEndPoint serverEP = new IPEndPoint(IPAddress.Broadcast, Fluorcam.Const.PORT);
                }

                client.Close();
                return null;
            }
        }

        /// <summary>
        /// Only interfaces of type Ethernet whose status is not Down are used, so wireless and
        /// loopback types are left out. Within them, every address that is not IPv6 is taken
        /// together with its IPv4Mask.
        /// </summary>
        private List<NetworkInfo> GetNetworkInterfaces()
        {
            List<NetworkInfo> addrList = new List<NetworkInfo>();
            foreach (NetworkInterface nif in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nif.NetworkInterfaceType == NetworkInterfaceType.Ethernet && nif.OperationalStatus != OperationalStatus.Down)
                {
                    foreach (var addr in nif.GetIPProperties().UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily != AddressFamily.InterNetworkV6)
                        {
                            addrList.Add(new NetworkInfo(addr.Address, addr.IPv4Mask));
                        }
                    }
                }
            }
            return addrList;
        }



    }
}
