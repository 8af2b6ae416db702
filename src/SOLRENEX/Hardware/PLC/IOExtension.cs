/*
 * Turns the out- and ref-style read calls of IO into calls that return a value. ReadInt16 reads
 * the same 16-bit word as ReadUInt16 and reinterprets it as signed, so 0xFFFF becomes -1.
 * ReadInt32 reads four raw bytes and decodes them with BitConverter in the machine's byte order.
 */
using System;

namespace SOLRENEX.Hardware.PLC
{
    public static class IOExtension
    {
        public static bool ReadBit(this IO io, int addr, int bit, int type)
        {
            bool val;
            io.ReadBit(addr, bit, type, out val);
            return val;
        }

        public static UInt16 ReadUInt16(this IO io, int addr, int type)
        {
            UInt16 val;
            io.ReadWord(addr, type, out val);
            return val;
        }

        public static Int16 ReadInt16(this IO io, int addr, int type)
        {
            UInt16 val;
            io.ReadWord(addr, type, out val);
            return (Int16)val;
        }

        public static int ReadInt32(this IO io, int addr, int type)
        {
            byte[] data = new byte[4];
            io.ReadArray(addr, type, ref data);
            return BitConverter.ToInt32(data, 0);
        }

    }
}
