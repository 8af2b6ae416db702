/*
 * Reads typed values, zero-terminated strings and RGB colours from a BinaryReader, in the byte
 * layouts that BinaryWriterExtension writes for strings and colours.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;

namespace SOLRENEX.Fluorcam.Common
{
    public static class BinaryReaderExtension
    {
        /// <summary>
        /// Maps each supported type to the BinaryReader call that reads it; string here means the
        /// reader's length-prefixed format, not the zero-terminated one.
        /// </summary>
        static Dictionary<Type, Func<BinaryReader, Object>> readFuncs = new Dictionary<Type, Func<BinaryReader, object>>()
        {
            { typeof(bool), s => s.ReadBoolean() },
            { typeof(byte), s => s.ReadByte() },
            { typeof(double), s => s.ReadDouble() },
            { typeof(float), s => s.ReadSingle() },
            { typeof(short), s => s.ReadInt16() },
            { typeof(int), s => s.ReadInt32() },
            { typeof(long), s => s.ReadInt64() },
            { typeof(string), s => s.ReadString() },
        };

        public static T ReadValue<T>(this BinaryReader r)
        {
            if (readFuncs.ContainsKey(typeof(T)))
            {
                // The delegate returns a boxed value, which the cast unboxes to T.
                return ((T)readFuncs[typeof(T)](r));
            }
            else
            {
                throw new Exception(string.Format("{0} is unsupported data type", typeof(T)));
            }
        }

        public static string ReadCString(this BinaryReader r)
        {
            string text = string.Empty;
            while (true)
            {
                // Each byte becomes the char with the same code, so bytes 0-255 map directly;
                // reaching end of stream before a zero byte throws from ReadByte.
                var c = (char)r.ReadByte();
                if (c == '\0')
                {
                    break;
                }
                text += c.ToString();
            }
            return text;
        }

        public static Color ReadColor(this BinaryReader r)
        {
            var R = r.ReadByte();
            var G = r.ReadByte();
            var B = r.ReadByte();
            // Only three bytes are stored, so alpha comes back as 255.
            return Color.FromArgb(R, G, B);
        }
    }
}
