/*
 * Holds an interface's address and mask and works out the subnet broadcast address when it is
 * constructed.
 */
using System;
using System.Net;
using System.Text;

namespace SOLRENEX.Hardware.SimplePacket
{
    internal struct NetworkInfo
    {
        public IPAddress Address { get; private set; }
        public IPAddress Mask { get; private set; }
        public IPAddress Broadcast { get; private set; }
        public NetworkInfo(IPAddress addr, IPAddress mask)
        {
            this.Address = addr;
            this.Mask = mask;
            Broadcast = CalculateBroadcast(addr, mask);
        }

        public static IPAddress CalculateBroadcast(IPAddress address, IPAddress mask)
        {
            int a = BitConverter.ToInt32(address.GetAddressBytes(), 0);
            int m = BitConverter.ToInt32(mask.GetAddressBytes(), 0);
            return new IPAddress(BitConverter.GetBytes(a | ~m));
        }
    }
}
