/*
 * Writes zero-terminated ASCII strings and three-byte RGB colours, in the layout that ReadCString
 * and ReadColor read back.
 */
using System.Drawing;
using System.IO;
using System.Text;

namespace SOLRENEX.Fluorcam.Common
{
    public static class BinaryWriterExtension
    {
        public static void WriteCString(this BinaryWriter w, string text)
        {
            text += '\0';
            var buff = Encoding.ASCII.GetBytes(text);
            w.Write(buff);
        }

        public static void WriteColor(this BinaryWriter w, System.Drawing.Color color)
        {
            w.Write(color.R);
            w.Write(color.G);
            // Alpha is dropped; reading it back gives 255.
            w.Write(color.B);
        }
    }
}
