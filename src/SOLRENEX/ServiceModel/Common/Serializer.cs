/*
 * Builds a byte buffer by appending values in order; since the class is itself a List<byte>,
 * callers read the result straight from it. Numbers go in through BitConverter, byte arrays and
 * length-prefixed strings carry a 4-byte int count first, and C strings end with a zero byte.
 * ComputeCRC folds the whole buffer into one byte.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SOLRENEX.ServiceModel.Common
{
	public class Serializer : List<byte>
	{
		#region Public Methods

		public void Put(bool value)
		{
			// A bool takes one byte: 1 for true, 0 for false.
			Add(value ? (byte)1 : (byte)0);
		}

		public void Put(byte value)
		{
			Add(value);
		}

		public void Put(sbyte value)
		{
			// The cast keeps the bit pattern, so -1 is stored as 0xFF.
			Add((byte)value);
		}

		public void Put(short value)
		{
			// BitConverter writes in the machine's byte order, which is little-endian on common
			// .NET platforms.
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(ushort value)
		{
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(int value)
		{
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(uint value)
		{
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(long value)
		{
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(ulong value)
		{
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(float value)
		{
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(double value)
		{
			var array = BitConverter.GetBytes(value);
			AddRange(array);
		}

		public void Put(byte[] value)
		{
			// Length prefix, for example a 3-byte array adds 4 bytes of count and then the 3 data
			// bytes, 7 in all.
			Put(value.Length);
			AddRange(value);
		}

		public void PutLenAsciiStr(String value)
		{
			var bytes = Encoding.ASCII.GetBytes(value);
			Put(bytes);
		}

		public void PutLenWideStr(String value)
		{
			// UTF-16 uses two bytes per character, so a 2-character string adds a count of 4 and
			// then 4 bytes.
			var bytes = Encoding.Unicode.GetBytes(value);
			Put(bytes);
		}

		public void PutCStr(String value)
		{
			// There is no length prefix, only the terminating zero; Encoding.ASCII turns non-ASCII
			// characters into '?'.
			var bytes = Encoding.ASCII.GetBytes(value);
			AddRange(bytes);
			Put((byte)0);
		}

		public byte ComputeCRC()
		{
			// XOR of every byte in the buffer; for bytes 1, 2, 3 the result is 0, and an empty
			// buffer also gives 0.
			byte crc = 0;
			for (int i = 0; i < Count; i++)
			{
				crc ^= this[i];
			}

			return crc;
		}
		#endregion //Public Methods
	}
}
