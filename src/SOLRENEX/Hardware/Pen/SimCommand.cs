/*
 * Base for simulated pen commands that read a request from one buffer and write a reply into
 * another. Subclasses set done, which IsDone reports. The static helpers parse the two-character
 * command code and zero-terminated text.
 */
using System;
using System.Linq;
using System.Text;
using SOLRENEX.ServiceModel.IO;

namespace SOLRENEX.Hardware.Pen
{
    public abstract class SimCommand
    {
        protected bool done = false;

        public abstract void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer);

        public bool IsDone()
        {
            return done;
        }

        /// <summary>
        /// Reads exactly two bytes and turns each into a character to form the command code.
        /// </summary>
        public static string ReadCommand(ByteBuffer inputBuffer)
        {
            var result = String.Empty;
            result += ((char)inputBuffer.ReadByte()).ToString();
            result += ((char)inputBuffer.ReadByte()).ToString();
            return result;
        }

        /// <summary>
        /// Reads until a zero byte. The terminator is consumed but is not added to the result.
        /// </summary>
        public static string ReadToEnd(ByteBuffer inputBuffer)
        {
            var builder = new StringBuilder();
            Byte data;

            while ((data = inputBuffer.ReadByte()) != 0)
            {
                builder.Append((char)data);
            }

            return builder.ToString();
        }
    }
}
