/*
 * Shared constants for the Fluorcam protocol: the UDP port that discovery broadcasts to, the
 * property ids used with GetProperty and SetProperty, and the folder holding the fake device's
 * data.
 */
using System.Reflection;

namespace SOLRENEX.Hardware.SimplePacket.Fluorcam
{
    public static class Const
    {
        public const int PORT = 4000;
        public static class CamProp
        {
            public const byte TS = 0x01;
            public const byte TS_RANGE = 0x02;
            public const byte SHUTTER = 0x03;
            public const byte SHUTTER_RANGE = 0x04;
            public const byte VIEW = 0x05;
            public const byte GAIN = 0x06;
            public const byte GAIN_RANGE = 0x07;
            public const byte HDR = 0x08;
            public const byte FW_INIT = 0x09;
            public const byte FW_POS = 0x0A;
        }
        /// <summary>
        /// Resolved once, when the type is initialized, under the executing assembly's folder as
        /// SimplePacket/Fluorcam/Fake.
        /// </summary>
        public static string FAKE_DIRECTORY = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SimplePacket", "Fluorcam", "Fake"));
    }
}
