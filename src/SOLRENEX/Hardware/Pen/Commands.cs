/*
 * Sends pen commands as ASCII text over a SerialIO and reads the answers. Each exchange locks the
 * io object, so commands from different threads never interleave on the line. Text answers are
 * read as zero-terminated strings, and numbers are parsed from that text. MR reads memory in
 * check-summed blocks and acknowledges each one before the next arrives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen
{
    /// <summary>
    /// Commands common to the pens (FluorPen, AquaPen, SpectraPen)
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// The largest number of data bytes in one MR block, not counting the check byte.
        /// </summary>
        private const int BLOCK = 256;

        public static string WH(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                Write(io, "WH");
                return DataConvert.ReadCString(io, timeout);
            }
        }

        public static string VE(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                Write(io, "VE");
                return DataConvert.ReadCString(io, timeout);
            }
        }

        // memory size
        public static int MS(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                Write(io, "MS");
                // int.Parse throws a FormatException if the answer text is not a number.
                return int.Parse(DataConvert.ReadCString(io, timeout));
            }
        }

        // last written memory address
        public static int ML(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                Write(io, "ML");
                return int.Parse(DataConvert.ReadCString(io, timeout));
            }
        }

        // memory erase, no answer
        public static void ME(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                // Nothing is read back, so the timeout is not used here.
                Write(io, "ME");
            }
        }

        // set parameter, no answer
        public static void DS(SerialIO io, TimeSpan timeout, string text)
        {
            lock (io)
            {
                // The parameter text is terminated with a zero byte, the same way the pen
                // terminates its text answers.
                Write(io, "DS" + text + '\0');
            }
        }

        // memory read: blocks of up to 256 bytes and a check byte, each confirmed with OK
        public static byte[] MR(SerialIO io, TimeSpan timeout, int from, int to)
        {
            lock (io)
            {
                // For example, from 0 to 600 sends "MR0:600\0" and expects 600 bytes, in blocks of
                // 256, 256 and 88.
                Write(io, "MR" + from + ":" + to + '\0');
                var result = new List<byte>();
                int length = to - from;
                // If to <= from, the command is still sent, but nothing is read and an empty array
                // is returned.
                while (length > 0)
                {
                    int n = Math.Min(BLOCK, length);
                    var block = new byte[n + 1];
                    // Each block has n data bytes plus one check byte, and each read waits up to
                    // the full timeout.
                    io.Read(block, 0, n + 1, timeout);
                    byte sum = 0;
                    foreach (byte b in block)
                        sum += b;
                    // The data bytes and the check byte must add up to 0 modulo 256; on a
                    // mismatch, ER is sent and the bytes read so far are dropped.
                    if (sum != 0)
                    {
                        Write(io, "ER");
                        throw new Exception("MR: wrong check sum");
                    }
                    Write(io, "OK");
                    // The check byte is left out of the result.
                    result.AddRange(new ArraySegment<byte>(block, 0, n));
                    length -= n;
                }
                return result.ToArray();
            }
        }

        private static void Write(SerialIO io, string text)
        {
            // Characters outside ASCII are encoded as '?'.
            var data = Encoding.ASCII.GetBytes(text);
            io.Write(data, 0, data.Length);
        }
    }
}
