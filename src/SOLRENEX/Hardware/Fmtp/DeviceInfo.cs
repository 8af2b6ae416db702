/*
 * Plain holder for identity data that FmtpChannel fills by querying the device.
 */
using System;

namespace SOLRENEX.Hardware.Fmtp
{
    public class DeviceInfo
    {
        public string Name;
        public string Type;
        public uint ID;
        public string FwID;
        public string FwVersion;
    }
}
