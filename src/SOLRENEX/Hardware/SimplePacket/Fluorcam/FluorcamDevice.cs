/*
 * Client-side wrappers for the Fluorcam command set. Each method builds a Command, which starts
 * with a new sequence number, appends a two-letter code and its arguments, and sends it through
 * the inherited Query, some with an explicit timeout. Most then call CheckOK, which turns a
 * nonzero status into an exception. Readers continue from the reply's stream position just past
 * the status. DI reads a length-prefixed string, RM and RF hand the stream to FrameData, and the
 * I2C and property reads return the remaining bytes. The hardware helpers pack a sub-command into
 * an "EC" request whose single argument is a length-prefixed byte block beginning with a
 * sub-command letter. Only RF is serialized through locker.
 */
using SOLRENEX.Fluorcam.Common;
using SOLRENEX.Hardware.Common;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLRENEX.Hardware.SimplePacket.Fluorcam
{
    public class FluorcamDevice : SimplePacketChannel
    {
        /// <summary>
        /// Taken only by RF.
        /// </summary>
        object locker = new object();
        public FluorcamDevice(IDetector<Packet> detector)
            : base(detector)
        {

        }

        public void PG()
        {
            Command req = new Command();
            req.PutCommand("PG");
            Command ans = Query(req, TimeSpan.FromSeconds(2));
            ans.CheckOK("PG");
        }


        /// <summary>
        /// The block is sent with a 4-byte length prefix through the Query overload that takes no
        /// timeout.
        /// </summary>
        public void EC(byte[] command)
        {
            Command req = new Command();
            req.PutCommand("EC");
            req.Put(command);
            Command ans = Query(req);
        }

        /// <summary>
        /// Sends the two values as single raw bytes after the command code.
        /// </summary>
        public void SE(byte bit, byte value)
        {
            Command req = new Command();
            req.PutCommand("SE");
            req.Put(bit);
            req.Put(value);
            Command ans = Query(req);
        }

        /// <summary>
        /// After the status comes a 4-byte length and then the text; ReadText throws if the length
        /// is more than the bytes that remain.
        /// </summary>
        public string DI()
        {
            Command req = new Command();
            req.PutCommand("DI");
            Command ans = Query(req, TimeSpan.FromSeconds(2));
            ans.CheckOK("DI");
            int count = ans.ReadInt32();
            return ans.ReadText(count);
        }

        /// <summary>
        /// Sends the byte count, then each value low byte first, so 0x1234 goes out as 0x34, 0x12.
        /// size must not exceed events.Length, or the indexing throws.
        /// </summary>
        public void LE(UInt16[] events, int size)
        {
            Command req = new Command();
            req.PutCommand("LE");
            // Two bytes per event, so size 3 sends 6.
            req.Put(2 * size);
            for (int j = 0; j < size; j++)
            {
                UInt16 val = events[j];
                req.Put((byte)val);
                req.Put((byte)(val >> 8));
            }
            Command ans = Query(req, TimeSpan.FromSeconds(2));
            ans.CheckOK("LE");
        }


        /// <summary>
        /// Sends size as a 4-byte int, then size raw bytes from arr, with a 10-second timeout.
        /// </summary>
        public void LX(byte[] arr, int size)
        {
            Command req = new Command();
            req.PutCommand("LX");
            req.Put(size);
            for (int j = 0; j < size; j++)
            {
                req.Put(arr[j]);
            }
            Command ans = Query(req, TimeSpan.FromSeconds(10));
            ans.CheckOK("LX");
        }

        /// <summary>
        /// SR and SG differ from ST and PG only in that the caller supplies the timeout.
        /// </summary>
        public void SR(TimeSpan timeout)
        {
            Command req = new Command();
            req.PutCommand("SR");
            Command ans = Query(req, timeout);
            ans.CheckOK("SR");
        }

        public void SG(TimeSpan timeout)
        {
            Command req = new Command();
            req.PutCommand("SG");
            Command ans = Query(req, timeout);
            ans.CheckOK("SG");
        }

        public void ST()
        {
            Command req = new Command();
            req.PutCommand("ST");
            Command ans = Query(req, TimeSpan.FromSeconds(2));
            ans.CheckOK("ST");
        }

        /// <summary>
        /// After CheckOK the stream is positioned at the frame payload, and FrameData.LoadFrom
        /// reads it from there.
        /// </summary>
        public SOLRENEX.Fluorcam.Common.FrameData RM(TimeSpan timeout)
        {
            Command req = new Command();
            req.PutCommand("RM");
            Command ans = Query(req, timeout);
            ans.CheckOK("RM");
            Stream data = ans.GetStream();
            FrameData frame = new FrameData();
            frame.LoadFrom(data);
            return frame;
        }



        /// <summary>
        /// Same exchange as RM, but done under locker so that concurrent RF calls run one at a
        /// time.
        /// </summary>
        public SOLRENEX.Fluorcam.Common.FrameData RF(TimeSpan timeout)
        {
            lock (locker)
            {
                Command req = new Command();
                req.PutCommand("RF");
                Command ans = Query(req, timeout);
                ans.CheckOK("RF");
                Stream data = ans.GetStream();
                FrameData frame = new FrameData();
                frame.LoadFrom(data);
                return frame;
            }
        }


        /// <summary>
        /// Only the low two bits of reg are used. Example: reg 2 gives (2 &lt;&lt; 1) | 0x18 =
        /// 0x1C. value is shifted left by two and split into two bytes, so 0x155 becomes 0x554,
        /// giving b1 0x05 and b2 0x54, and only the low 14 bits of value survive. The byte 3 after
        /// 'S' counts the three bytes that follow it.
        /// </summary>
        public void Set5311(int reg, int value)
        {
            byte command = (byte)(reg & 0x03);
            command <<= 1;
            command |= (0x18);

            value <<= 2;
            byte b1 = (byte)(value >> 8);
            byte b2 = (byte)(value);
            Command req = new Command();
            req.PutCommand("EC");
            List<byte> data = new List<byte>();
            data.Add((byte)'S');
            data.Add((byte)0x3);
            data.Add(command);
            data.Add(b1);
            data.Add(b2);
            req.Put(data.ToArray());
            Query(req);
        }

        /// <summary>
        /// Example: addr 1 and reg 2 give command 0x9A and reg_cmd 0x14. The 10-bit value is split
        /// with bits 9 to 2 in b_hi and bits 1 to 0 in the top of b_lo, so 0x3FF gives 0xFF and
        /// 0xC0. The 0x4 byte counts the four bytes that follow.
        /// </summary>
        public void SetDAC(int addr, int reg, int value)
        {
            byte command = (byte)(0x98 + 2 * addr);
            byte reg_cmd = (byte)(0x10 + 2 * reg);
            byte b_hi = (byte)(value >> 2);
            byte b_lo = (byte)(value << 6);
            Command req = new Command();
            req.PutCommand("EC");

            List<byte> data = new List<byte>();
            data.Add((byte)'S');
            data.Add((byte)0x4);
            data.Add(command);
            data.Add(reg_cmd);
            data.Add(b_hi);
            data.Add(b_lo);

            req.Put(data.ToArray());
            Query(req);
        }

        /// <summary>
        /// The count byte is data.Length cast to byte, so a 300-byte payload is announced as 44.
        /// </summary>
        public void SendI2C(byte[] data)
        {
            Command req = new Command();
            req.PutCommand("EC");

            List<byte> lst = new List<byte>();
            lst.Add((byte)'S');
            lst.Add((byte)data.Length);
            lst.AddRange(data);

            req.Put(lst.ToArray());
            Command ans = Query(req, TimeSpan.FromSeconds(2));
            ans.CheckOK("EC");
        }

        /// <summary>
        /// Sends 'V', len and addr. The reply after the status must start with a 4-byte length
        /// equal to len, or an exception is thrown. The method returns every byte left in the
        /// reply, not just len of them.
        /// </summary>
        public byte[] ReadI2C(byte addr, byte len)
        {
            Command req = new Command();
            req.PutCommand("EC");

            List<byte> lst = new List<byte>();
            lst.Add((byte)'V');
            lst.Add(len);
            lst.Add(addr);
            req.Put(lst.ToArray());
            Command ans = Query(req, TimeSpan.FromSeconds(2));
            ans.CheckOK("EC");
            // data is the same stream ans reads from, so after ReadInt32 its position is just past
            // the length field.
            Stream data = ans.GetStream();
            int size = ans.ReadInt32();
            if (len != size)
                throw new Exception(string.Format("Command readI2C returned length: {0}", size));
            int sz = (int)(data.Length - data.Position);
            return Command.ReadFromStream(data, sz);

        }

        /// <summary>
        /// Same exchange as ReadI2C, using sub-command 'W'.
        /// </summary>
        public byte[] ReadI2CXY(byte addr, byte len)
        {
            Command req = new Command();
            req.PutCommand("EC");

            List<byte> lst = new List<byte>();
            lst.Add((byte)'W');
            lst.Add(len);
            lst.Add(addr);
            req.Put(lst.ToArray());
            Command ans = Query(req, TimeSpan.FromSeconds(2));
            ans.CheckOK("EC");
            Stream data = ans.GetStream();
            int size = ans.ReadInt32();
            if (len != size)
                throw new Exception(string.Format("Command readI2CXY returned length: {0}", size));
            int sz = (int)(data.Length - data.Position);
            return Command.ReadFromStream(data, sz);
        }




        /// <summary>
        /// '@', id and arg go out with no count byte, unlike the 'S' blocks, and the wait is the
        /// caller's timeout.
        /// </summary>
        public void SetProperty(byte id, byte[] arg, TimeSpan timeout)
        {
            Command req = new Command();
            req.PutCommand("EC");
            List<byte> lst = new List<byte>();
            lst.Add((byte)'@');
            lst.Add(id);
            lst.AddRange(arg);


            req.Put(lst.ToArray());
            Command ans = Query(req, timeout);
            ans.CheckOK("EC");
        }

        /// <summary>
        /// Returns every byte after the status unchanged; the typed accessors in
        /// FluorcamDeviceExtension decode ints from offset 0 of this array.
        /// </summary>
        public byte[] GetProperty(byte id)
        {
            Command req = new Command();
            req.PutCommand("GP");
            req.Put(id);
            Command ans = Query(req);
            ans.CheckOK("GP");
            Stream data = ans.GetStream();
            int sz = (int)(data.Length - data.Position);
            return Command.ReadFromStream(data, sz);
        }


    }
}
