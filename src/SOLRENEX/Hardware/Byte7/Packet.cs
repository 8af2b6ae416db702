using System;
using System.Linq;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// This is packet to manage communication
    /// It is base class for Command
    /// </summary>
    public class Packet
    {
        private const int LENGTH = 7;

        #region property
        public AddressType Type
        {
            get
            {
                // Byte 2 holds the type in its high nibble and address bits 8..11 in its low
                // nibble; with byte 3 that makes a 12-bit address, 0..4095.
                return (AddressType)(packet[2] >> 4);
            }
        }

        public int Address
        {
            get
            {
                return (packet[2] & 0x0F) << 8 | packet[3];
            }
        }

        public int Opcode
        {
            get
            {
                // Byte 4 holds the opcode in its top 6 bits (0..63) and payload bits 8..9 in its
                // low 2; with byte 5 that makes a payload of 0..1023.
                return packet[4] >> 2;
            }
        }

        public int Payload
        {
            get
            {
                return (packet[4] & 0x03) << 8 | packet[5];
            }
        }
        #endregion

        private byte[] packet = new byte[LENGTH];

        /// <summary>
        /// Wraps the given array without copying; only Parse calls it, after the length and CRC
        /// checks.
        /// </summary>
        private Packet(byte[] data)
        {
            packet = data;
        }

        #region public interface
        

        /// <summary>
        /// This creates the packet for peer to peer communication (used in Suntrap protocol)
        /// </summary>
        /// <param name="opcode"></param>
        public Packet(int opcode, int data)
        {
            AddressType type = AddressType.ONE;
            int address = 0;
            // The peer packet always uses type ONE and address 0, behind a different pair of
            // leading bytes.
            packet[0] = 0x55;
            packet[1] = 0x56;
            packet[2] = (byte)(((int)type << 4) | (address >> 8) & 0x0F);
            packet[3] = (byte)(address & 0xFF);
            packet[4] = (byte)((opcode << 2) | (data >> 8) & 0x03);
            packet[5] = (byte)(data & 0xFF);
            ComputeCRC();
        }

        /// <summary>
        /// This creates a packet based on Suntrap protocol packs
        /// it is binded with the constructor byte array
        /// </summary>
        /// <param name="type"></param>
        /// <param name="address"></param>
        /// <param name="opcode"></param>
        /// <param name="data"></param>
        public Packet(AddressType type, int address, int opcode, int data)
        {
            // suntrap exception - move to group range
            if (type==AddressType.GROUP && address < 1000)
                address +=  1000;
            packet[0] = 0x53;
            packet[1] = 0x54;
            // Out-of-range values are cut to their bit fields, not rejected: address 4101 goes out
            // as 5, and group 5 goes out as 1005.
            packet[2] = (byte)(((int)type << 4) | (address >> 8) & 0x0F);
            packet[3] = (byte)(address & 0xFF);
            packet[4] = (byte)((opcode << 2) | (data >> 8) & 0x03);
            packet[5] = (byte)(data & 0xFF);
            // The last byte is the XOR of the first six, so all seven XOR to zero, which Parse
            // checks.
            ComputeCRC();
        }

        /// <summary>
        /// Channel 2, instr 3 gives opcode 11; channel must be 0..15 to fit the 6-bit opcode.
        /// </summary>
        public Packet(AddressType type, int address, int channel, int instr, int data)
            :this(type, address, (channel << 2) | instr&0x03, data) 
        {

        }

        /// <summary>
        /// This checks if data is valid and throws error if is not valid
        /// if data are ok it returns Packet, that contains these data.
        /// </summary>
        /// <param name="data">Wanted data</param>
        /// <returns></returns>
        public static Packet Parse(byte[] data)
        {
            // A wrong length throws a plain Exception and a bad checksum throws CrcException;
            // Byte7Processor catches only the latter.
            if (data.Length != LENGTH)
                throw new Exception("Data length is wrong");
            
            byte crc = 0;
            for (int i = 0; i < LENGTH; i++)
                crc ^= data[i];
            if (crc != 0)
                throw new CrcException();

            return new Packet(data);
        }

        /// <summary>
        /// This gets the byte field of packet
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray()
        {
            // Returns a copy, so callers cannot change the packet.
            return (byte[])packet.Clone();
        }
        #endregion

        #region service private
        private void ComputeCRC()
        {
            packet[6] = 0;
            for (int i = 0; i < LENGTH - 1; i++)
                packet[6] ^= packet[i];
        }
        #endregion
    }

    public static class PacketExtension
    {
        public static void Write(this SerialIO io, Packet packet)
        {
            byte[] array = packet.ToArray();
            io.Write(array, 0, array.Length);
        }
    }


    public class CrcException : Exception
    {
        public CrcException() : base("CRC is wrong") { }
    }
}
