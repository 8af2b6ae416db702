/*
 * Every read and write goes through Take, so any overrun throws IndexOutOfRangeException before a
 * byte is touched. In write mode, Limit is the capacity and Pos is the count written so far. Flip
 * switches to reading those bytes, and Compact returns to write mode while keeping the bytes not
 * yet read. Multi-byte values are converted with BitConverter.
 */
using System;
using System.Text;

namespace SOLRENEX.ServiceModel.IO
{
	/// <summary>
	/// Little-endian byte buffer: Put writes at Pos, Flip turns it for reading, Compact keeps the unread bytes
	/// </summary>
	public class ByteBuffer
	{
		public byte[] Data { get; private set; }
		public int Pos { get; private set; }
		public int Limit { get; private set; }
		/// <summary>
		/// In write mode this is the free space; in read mode it is the number of bytes not yet
		/// read.
		/// </summary>
		public int Remaining { get { return Limit - Pos; } }

		public ByteBuffer(int capacity)
		{
			Data = new byte[capacity];
			Clear();
		}

		public void Clear()
		{
			Pos = 0;
			Limit = Data.Length;
		}

		public void Flip()
		{
			// For example, after 10 bytes are put, Pos is 10; Flip makes Limit 10 and Pos 0, so
			// only those 10 bytes can be read.
			Limit = Pos;
			Pos = 0;
		}

		public void Compact()
		{
			// For example, with Limit 10 and Pos 4, the 6 unread bytes move to indexes 0 to 5, Pos
			// becomes 6 and Limit goes back to capacity; BlockCopy handles the overlapping copy.
			var count = Remaining;
			Buffer.BlockCopy(Data, Pos, Data, 0, count);
			Pos = count;
			Limit = Data.Length;
		}

		public void Put(byte value)
		{
			// Take runs first, so a full buffer throws without writing anything.
			Take(1);
			Data[Pos - 1] = value;
		}

		public void Put(byte[] data)
		{
			Put(data, 0, data.Length);
		}

		public void Put(byte[] data, int offset, int count)
		{
			// Take is evaluated as an argument before the copy, so the space is checked and
			// reserved before any byte moves.
			Buffer.BlockCopy(data, offset, Data, Take(count), count);
		}

		public void Put(int value)
		{
			// Always takes 4 bytes.
			Put(BitConverter.GetBytes(value));
		}

		public void PutText(string text)
		{
			Put(Encoding.ASCII.GetBytes(text));
		}

		public byte ReadByte() { return Data[Take(1)]; }
		public sbyte ReadSByte() { return (sbyte)Data[Take(1)]; }
		public bool ReadBool() { return Data[Take(1)] != 0; }
		public short ReadShort() { return BitConverter.ToInt16(Data, Take(2)); }
		public ushort ReadUShort() { return BitConverter.ToUInt16(Data, Take(2)); }
		public int ReadInt() { return BitConverter.ToInt32(Data, Take(4)); }
		public uint ReadUint() { return BitConverter.ToUInt32(Data, Take(4)); }
		public long ReadLong() { return BitConverter.ToInt64(Data, Take(8)); }
		public float ReadFloat() { return BitConverter.ToSingle(Data, Take(4)); }
		public double ReadDouble() { return BitConverter.ToDouble(Data, Take(8)); }

		public byte[] ReadArray(int len)
		{
			var array = new byte[len];
			ReadArray(array, 0, len);
			return array;
		}

		public void ReadArray(byte[] dst, int off, int len)
		{
			// The range is checked against Remaining before the copy starts.
			Buffer.BlockCopy(Data, Take(len), dst, off, len);
		}

		// moves Pos by count and gives the old Pos
		private int Take(int count)
		{
			if (count > Remaining) throw new IndexOutOfRangeException("ByteBuffer: " + count + " > " + Remaining);
			Pos += count;
			return Pos - count;
		}
	}
}
