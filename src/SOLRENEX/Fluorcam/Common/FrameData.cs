/*
 * Holds one frame as a flat array of 16-bit pixels with width, height, bit depth and bytes per
 * pixel, and saves or loads it as a binary block. SetSize allocates the array, and the sizing
 * constructors and LoadFrom go through it. The processing methods (clamped subtraction, saturation
 * check, min/max with optional histogram, row copy) assume Pixels holds Width*Height values. Only
 * two bytes per pixel are accepted.
 */
using System;
using System.IO;
using System.Text;

namespace SOLRENEX.Fluorcam.Common
{
    public class FrameData: IStorable
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Bits { get; private set; }
        public int Bytes { get; private set; }
        public UInt16[] Pixels { get; private set; }

        /// <summary>
        /// True until a non-zero size has been set.
        /// </summary>
        public bool Empty { get { return (Pixels == null); } }

        public FrameData()
        {
            Bits = Bytes = Height = Width = 0;
            Pixels = null;
        }

        public FrameData(int width, int height, int bits, int bytes) : this()
        {
            SetSize(width, height, bits, bytes);
        }

        /// <summary>
        /// Does not chain to the default constructor; SetSize allocates a new array and the values
        /// are copied, so the two frames share no buffer.
        /// </summary>
        public FrameData(FrameData src)
        {
            SetSize(src.Width, src.Height, src.Bits, src.Bytes);
            Array.Copy(src.Pixels, Pixels, src.Pixels.Length);
        }

        public void SetSize(int width, int height, int bits, int bytes)
        {
            if(bytes != 2)
            {
                throw new Exception("Unsupported data format");
            }
            // An identical format returns early, keeping the existing array and its pixel values.
            if ((Width == width) && (Height == height) && (Bits == bits) && (Bytes == bytes))
            {
                return;
            }

            Width = width;
            Height = height;
            Bits = bits;
            Bytes = bytes;
            var size = Width * Height;
            // A zero area allocates no array.
            if (size == 0)
            {
                return;
            }
            Pixels = new UInt16[size];
            if (Pixels == null)
            {
                throw new Exception("TFrameData::setSize -> realloc .. failure");
            }
        }

        public void Clear()
        {
            for(var i = 0; i < Pixels.Length; i++)
            {
                Pixels[i] = 0;
            }
        }

        public void Subtract(FrameData sub)
        {
            if(Bytes != 2)
            {
                throw new Exception("Unsupported data format");
            }
            // Both frames must have the same format, checked field by field.
            if((Width != sub.Width) || (Height != sub.Height) || (Bits != sub.Bits) || (Bytes != sub.Bytes))
            {
                throw new Exception("Invalid data format");
            }

            for(var i = 0; i < Width * Height; i++)
            {
                // Clamps at zero instead of wrapping: 100 minus 130 gives 0, while 130 minus 100
                // gives 30.
                if (Pixels[i] < sub.Pixels[i])
                {
                    Pixels[i] = 0;
                }
                else
                {
                    Pixels[i] -= sub.Pixels[i];
                }
            }
        }

        public bool IsSaturation()
        {
            if(Bytes != 2)
            {
                throw new Exception("Unsuported data format");
            }
            // Largest value Bits can hold, e.g. Bits 12 gives 4095; one pixel at that value makes
            // the frame saturated.
            UInt16 maxValue = (UInt16)((1 << Bits) - 1);
            bool saturated = false;
            for (var i = 0; i < Width * Height; i++)
            {
                saturated = saturated || (Pixels[i] == maxValue) ;
                if (saturated)
                {
                    break;
                }
            }
            return (saturated);
        }

        /// <summary>
        /// Needs at least one pixel, since min and max start from Pixels[0]. When hist is given it
        /// is cleared, then counts each pixel value at its own index, so it needs at least max+1
        /// entries, e.g. 1 &lt;&lt; Bits.
        /// </summary>
        public void GetMinMax(out UInt16 min, out UInt16 max, Int32[] hist)
        {
            if(Bytes != 2)
            {
                throw new Exception("Unsuported data format");
            }

            min = Pixels[0];
            max = Pixels[0];
            if (hist == null)
            {
                for (var i = 0; i < Width * Height; i++)
                {
                    if (Pixels[i] < min)
                    {
                        min = Pixels[i];
                    }
                    if (Pixels[i] > max)
                    {
                        max = Pixels[i];
                    }
                }
                return;
            }
            Array.Clear(hist, 0, hist.Length);
            for(var i = 0; i < Width * Height; i++)
            {
                if (Pixels[i] < min)
                {
                    min = Pixels[i];
                }
                if (Pixels[i] > max)
                {
                    max = Pixels[i];
                }
                hist[(int)Pixels[i]]++;
            }
        }

        /// <summary>
        /// Returns a copy of row index: Width values starting at offset Width*index.
        /// </summary>
        public UInt16[] ScanLine(int index)
        {
            UInt16[] line = new UInt16[Width];
            Array.Copy(Pixels, Width * index, line, 0, Width);
            return (line);
        }

        public void LoadFrom(Stream stream)
        {
            int width, height, bits, bytes;
            // leaveOpen true keeps the caller's stream open after the reader is disposed.
            using (BinaryReader r = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Header is four Int32 values, width, height, bits and bytes, followed by
                // Width*Height*Bytes raw pixel bytes, matching SaveTo.
                width = r.ReadInt32();
                height = r.ReadInt32();
                bits = r.ReadInt32();
                bytes = r.ReadInt32();
                SetSize(width, height, bits, bytes);
                byte[] data = r.ReadBytes(Width * Height * Bytes);
                // BlockCopy puts the bytes into the pixel array in the machine's byte order.
                System.Buffer.BlockCopy(data, 0, Pixels, 0, data.Length);
            }
        }

        public void SaveTo(System.IO.Stream stream)
        {
            using (BinaryWriter w = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                w.Write(Width);
                w.Write(Height);
                w.Write(Bits);
                w.Write(Bytes);
                byte[] data = new byte[Width * Height * Bytes];
                // Pixels are copied out as raw bytes in memory order.
                System.Buffer.BlockCopy(Pixels, 0, data, 0, data.Length);
                w.Write(data, 0, data.Length);
            }
        }
    }
}
