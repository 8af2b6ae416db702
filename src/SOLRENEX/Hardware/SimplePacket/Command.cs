/*
 * Builds and parses message bodies in a MemoryStream. The parameterless constructor starts a
 * request with a new sequence number from SeqID. PutCommand and the Put overloads then append the
 * command text and its arguments, and ToPacket copies the bytes out. The byte[] constructor loads
 * a received reply and rewinds it. CheckOK and the Read methods then consume the reply in order:
 * sequence number, status code, payload. Each read wraps the shared stream in a BinaryReader
 * opened with leaveOpen true, so disposing the reader leaves the stream open and the position
 * carries over from one call to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SOLRENEX.Fluorcam.Common;

namespace SOLRENEX.Hardware.SimplePacket
{
    public class Command
    {
        protected MemoryStream stream;
        protected BinaryWriter writer;
        public Command()
        {
            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
            // The first four bytes of every new request are its sequence number; Packet.SeqID
            // reads them back, and replies are matched on them.
            writer.Write(SeqID.Generate());
        }

        public Command(byte[] data)
        {
            stream = new MemoryStream();
            writer = new BinaryWriter(stream);
            writer.Write(data, 0, data.Length);
            // Rewinding puts the position at the sequence number, where CheckOK expects to start
            // reading.
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// ASCII bytes with no length prefix, so the receiver must know the length in advance; the
        /// fake transport reads exactly two characters.
        /// </summary>
        public void PutCommand(string cmdText)
        {
            byte[] data = Encoding.ASCII.GetBytes(cmdText);
            writer.Write(data);
        }



        /// <summary>
        /// Writes a 4-byte length followed by the ASCII bytes, the layout DI reads back with
        /// ReadInt32 then ReadText. Characters outside ASCII are encoded as '?'.
        /// </summary>
        public void Put(string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            writer.Write(data.Length);
            writer.Write(data);
        }

        /// <summary>
        /// The length comes from BitConverter in machine byte order, then the raw bytes follow. The
        /// EC sub-commands and the fake transport's replies use this framing.
        /// </summary>
        public void Put(byte[] data)
        {
            byte[] len = BitConverter.GetBytes(data.Length);
            writer.Write(len);
            writer.Write(data);
        }

        public void Put(int value)
        {
            writer.Write(value);
        }

        public void Put(byte value)
        {
            writer.Write(value);
        }
        /// <summary>
        /// Throws before reading if fewer than len bytes remain. ASCII text written by Put decodes
        /// to the same characters under UTF-8.
        /// </summary>
        public string ReadText(int len)
        {
            if (stream.Length - stream.Position < len)
                throw new Exception("Length is greater than current data");
            byte[] data = new byte[len];
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
                reader.Read(data, 0, len);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// There is no length check, so at the end of the stream BinaryReader throws
        /// EndOfStreamException.
        /// </summary>
        public byte ReadByte()
        {
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
                return reader.ReadByte();
        }

        public int ReadInt32()
        {
            if (stream.Length - stream.Position < 4)
                throw new Exception("Stream has not enough data");
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                return reader.ReadInt32();
            }
        }

        /// <summary>
        /// Must run on a reply whose position is still at the start, because it skips the 4-byte
        /// sequence number and then reads the status. Status 0 returns with the stream at the
        /// payload. Status 1 throws WaitException. Any other status reads a length field, then a
        /// message with ReadCString, and throws with the message prefixed by cmd and " -&gt; ".
        /// </summary>
        public void CheckOK(string cmd)
        {
            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                reader.ReadInt32();
                int code = reader.ReadInt32();
                if (code == 1)
                {
                    throw new WaitException();
                }
                if (code != 0)
                {
                    int clen = reader.ReadInt32();
                    string msg = reader.ReadCString();
                    throw new Exception(cmd + " -> " + msg);
                }
            }
        }
        public void CheckWait()
        {

        }
        /// <summary>
        /// ToArray copies the whole buffer whatever the current position, so calling this again
        /// resends the same sequence number.
        /// </summary>
        public Packet ToPacket()
        {
            if (stream == null) throw new Exception("It is answer!!!");
            return new Packet(stream.ToArray());
        }


        /// <summary>
        /// Returns the same stream that the Read methods use, so reads through it advance their
        /// position as well, and the reverse.
        /// </summary>
        public Stream GetStream()
        {
            return stream;
        }



        /// <summary>
        /// Reads len bytes from the current position and leaves the stream open for further reads.
        /// </summary>
        public static byte[] ReadFromStream(Stream str, int len)
        {
            byte[] data = new byte[len];
            using (BinaryReader reader = new BinaryReader(str, Encoding.UTF8, true))
                reader.Read(data, 0, len);
            return data;
        }


    }
}
