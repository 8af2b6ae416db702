/*
 * Encodes values into the tagged frames the pen protocol sends, and decodes tagged answer values
 * from a SerialIO. An encoded frame is one ValueID tag byte, then a four-byte element count from
 * BitConverter, then the elements in BitConverter byte order, with strings as ASCII. ConvertToByte
 * checks the runtime type and picks the matching private GetBytes overload. The Read* methods
 * expect the caller to have already read the tag byte; they read the count and then the payload.
 * Wait and Error wrap the single integer the device sends after those tags.
 */
using System;
using System.Collections.Generic;
using SOLRENEX.ServiceModel.IO.Serial;
using System.Text;

namespace SOLRENEX.Hardware.Pen
{
  public static class DataConvert
  {
      /// <summary>
      /// Reads four bytes as a big-endian integer, most significant byte first. Example: bytes 00
      /// 00 01 02 at offset give 1*256 + 2 = 258.
      /// </summary>
      public static int ToInt32(byte[] buffer, int offset)
      {
          return buffer[offset] * 256 * 256 * 256 + buffer[offset + 1] * 256 * 256 + buffer[offset + 2] * 256 + buffer[offset + 3];
      }

      /// <summary>
      /// Reads two bytes big-endian. Because bytes are unsigned, the result is always 0..65535.
      /// Example: 01 02 gives 258.
      /// </summary>
      public static int ToInt16(byte[] buffer, int offset)
      {
          return buffer[offset] * 256 + buffer[offset + 1];
      }

      /// <summary>
      /// Accepts a single value of type byte, short, ushort, int, uint, float, double or string, or
      /// a one-dimensional array of one of those numeric types. Anything else falls through to the
      /// "Unknown type" exception, including arrays of other element types such as string[]. A null
      /// argument fails at GetType.
      /// </summary>
      public static byte[] ConvertToByte(object data)
      {
          Type type = data.GetType();
          if (type.IsArray)
          {
              Type elementType = type.GetElementType();
              // Multi-dimensional arrays are rejected before any cast, because the casts below
              // only work for one-dimensional arrays.
              if (((Array)data).Rank != 1)
              throw new Exception("I can work with only 1 dimension array");
              if (elementType == typeof(byte))
                return GetBytes((byte[])data);
              else
                if (elementType == typeof(short))
                  return GetBytes((short[])data);
                else
                  if (elementType == typeof(ushort))
                    return GetBytes((ushort[])data);
                  else
                    if (elementType == typeof(int))
                      return GetBytes((int[])data);
                    else
                      if (elementType == typeof(uint))
                        return GetBytes((uint[])data);
                      else
                        if (elementType == typeof(float))
                          return GetBytes((float[])data);
                        else
                          if (elementType == typeof(double))
                            return GetBytes((double[])data);
          }
          else
          {
            if (type == typeof(byte))
              return GetBytes((byte)data);
            else
              if (type == typeof(short))
                return GetBytes((short)data);
              else
                if (type == typeof(ushort))
                  return GetBytes((ushort)data);
                else
                  if (type == typeof(int))
                    return GetBytes((int)data);
                  else
                    if (type == typeof(uint))
                      return GetBytes((uint)data);
                    else
                      if (type == typeof(float))
                        return GetBytes((float)data);
                      else
                        if (type == typeof(double))
                          return GetBytes((double)data);
                        else
                          if (type == typeof(string))
                            return GetBytes((string)data);
          }

          throw new Exception("Unknown type");
      }

      /// <summary>
      /// Frame layout is tag U8, the count, then the raw bytes. Example: {7, 8} on a little-endian
      /// machine gives 01, 02 00 00 00, 07 08.
      /// </summary>
      private static byte[] GetBytes(byte[] values)
      {
          var list = new List<byte>();
          list.Add((byte)ValueID.U8);
          list.AddRange(BitConverter.GetBytes(values.Length));
          list.AddRange(values);
          return list.ToArray();
      }

      /// <summary>
      /// Signed shorts share the U16 tag with ushort, so the receiver cannot tell their signedness.
      /// Each element takes two bytes.
      /// </summary>
      private static byte[] GetBytes(short[] values)
      {
          var list = new List<byte>();
          list.Add((byte)ValueID.U16);
          list.AddRange(BitConverter.GetBytes(values.Length));

          foreach (var value in values)
          {
              list.AddRange(BitConverter.GetBytes(value));
          }

          return list.ToArray();
      }

      private static byte[] GetBytes(ushort[] values)
      {
          var list = new List<byte>();
          list.Add((byte)ValueID.U16);
          list.AddRange(BitConverter.GetBytes(values.Length));

          foreach (var value in values)
          {
              list.AddRange(BitConverter.GetBytes(value));
          }

          return list.ToArray();
      }

      /// <summary>
      /// Signed ints are tagged U32 just like uint. Each element takes four bytes.
      /// </summary>
      private static byte[] GetBytes(int[] values)
      {
          var list = new List<byte>();
          list.Add((byte)ValueID.U32);
          list.AddRange(BitConverter.GetBytes(values.Length));

          foreach (var value in values)
          {
              list.AddRange(BitConverter.GetBytes(value));
          }

          return list.ToArray();
      }

      private static byte[] GetBytes(uint[] values)
      {
          var list = new List<byte>();
          list.Add((byte)ValueID.U32);
          list.AddRange(BitConverter.GetBytes(values.Length));

          foreach (var value in values)
          {
              list.AddRange(BitConverter.GetBytes(value));
          }

          return list.ToArray();
      }

      /// <summary>
      /// Each float takes four bytes, so the payload length is count*4.
      /// </summary>
      private static byte[] GetBytes(float[] values)
      {
          var list = new List<byte>();
          list.Add((byte)ValueID.Float);
          list.AddRange(BitConverter.GetBytes(values.Length));

          foreach (var value in values)
          {
              list.AddRange(BitConverter.GetBytes(value));
          }

          return list.ToArray();
      }

      /// <summary>
      /// Each double takes eight bytes, so the payload length is count*8.
      /// </summary>
      private static byte[] GetBytes(double[] values)
      {
          var list = new List<byte>();
          list.Add((byte)ValueID.Double);
          list.AddRange(BitConverter.GetBytes(values.Length));

          foreach (var value in values)
          {
              list.AddRange(BitConverter.GetBytes(value));
          }

          return list.ToArray();
      }

      /// <summary>
      /// A single value is framed as a one-element array: the tag, then a count of 1, then the
      /// value. The receiver therefore reads it exactly like an array of length one.
      /// </summary>
      private static byte[] GetBytes(byte value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.U8 };
          list.AddRange(BitConverter.GetBytes(1));
          list.Add(value);
          return list.ToArray();
      }

      private static byte[] GetBytes(short value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.U16 };
          list.AddRange(BitConverter.GetBytes(1));
          list.AddRange(BitConverter.GetBytes(value));
          return list.ToArray();
      }

      private static byte[] GetBytes(ushort value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.U16 };
          list.AddRange(BitConverter.GetBytes(1));
          list.AddRange(BitConverter.GetBytes(value));
          return list.ToArray();
      }

      private static byte[] GetBytes(int value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.U32 };
          list.AddRange(BitConverter.GetBytes(1));
          list.AddRange(BitConverter.GetBytes(value));
          return list.ToArray();
      }

      private static byte[] GetBytes(uint value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.U32 };
          list.AddRange(BitConverter.GetBytes(1));
          list.AddRange(BitConverter.GetBytes(value));
          return list.ToArray();
      }

      private static byte[] GetBytes(float value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.Float };
          list.AddRange(BitConverter.GetBytes(1));
          list.AddRange(BitConverter.GetBytes(value));
          return list.ToArray();
      }

      private static byte[] GetBytes(double value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.Double };
          list.AddRange(BitConverter.GetBytes(1));
          list.AddRange(BitConverter.GetBytes(value));
          return list.ToArray();
      }

      /// <summary>
      /// The count is value.Length in characters. Encoding.ASCII writes one byte per character,
      /// replacing non-ASCII ones with '?', so the count matches the byte count.
      /// </summary>
      private static byte[] GetBytes(string value)
      {
          var list = new List<byte>() { (byte)DataConvert.ValueID.String };
          list.AddRange(BitConverter.GetBytes(value.Length));
          list.AddRange(Encoding.ASCII.GetBytes(value));
          return list.ToArray();
      }

      /// <summary>
      /// Holds the number of milliseconds the device sends with a Wait tag. Commands.SPC sleeps
      /// that long and then resends the command.
      /// </summary>
      public class Wait
      {
          public int msec;

          public Wait(int msec)
          {
              this.msec = msec;
          }
      }

      /// <summary>
      /// Holds the error id sent with an Error tag. ReadAnswer stores it as an ordinary answer
      /// value instead of throwing it.
      /// </summary>
      public class Error
      {
          public int id;

          public Error(int id)
          {
              this.id = id;
          }
      }

      public static object ReadError(SerialIO io, TimeSpan timeout)
      {
          return new Error(io.ReadInt(timeout));
      }

      /// <summary>
      /// Rejects negative counts and counts whose byte size would overflow int. Example: with
      /// elementSize 8 the limit is int.MaxValue / 8 = 268435455, so a count of 268435456 throws.
      /// </summary>
      private static int ReadCount(SerialIO io, TimeSpan timeout, int elementSize)
      {
          int count = io.ReadInt(timeout);
          if (count < 0 || count > int.MaxValue / elementSize)
              throw new Exception(String.Format("Wrong data length <{0}>", count));
          return count;
      }

      /// <summary>
      /// The U8 payload is returned as an ASCII-decoded string, not as a byte array.
      /// </summary>
      public static object ReadU8(SerialIO io, TimeSpan timeout)
      {
          int len = ReadCount(io, timeout, 1);
          byte[] array = new byte[len];
          io.Read(array, 0, len, timeout);
          return Encoding.ASCII.GetString(array);
      }

      /// <summary>
      /// Buffer.BlockCopy reinterprets the raw bytes in machine byte order, which is the same order
      /// BitConverter uses on the encoding side.
      /// </summary>
      public static object ReadU16(SerialIO io, TimeSpan timeout)
      {
          int count = ReadCount(io, timeout, 2);
          int len = count * 2;
          byte[] data = new byte[len];
          io.Read(data, 0, len, timeout);
          UInt16[] array = new UInt16[count];
          Buffer.BlockCopy(data, 0, array, 0, len);
          return array;
      }

      public static object ReadU32(SerialIO io, TimeSpan timeout)
      {
          int count = ReadCount(io, timeout, 4);
          int len = count * 4;
          byte[] data = new byte[len];
          io.Read(data, 0, len, timeout);
          UInt32[] array = new UInt32[count];
          Buffer.BlockCopy(data, 0, array, 0, len);
          return array;
      }

      public static object ReadFloat(SerialIO io, TimeSpan timeout)
      {
          int count = ReadCount(io, timeout, 4);
          int len = count * 4;
          byte[] data = new byte[len];
          io.Read(data, 0, len, timeout);
          float[] array = new float[count];
          Buffer.BlockCopy(data, 0, array, 0, len);
          return array;
      }

      public static object ReadDouble(SerialIO io, TimeSpan timeout)
      {
          int count = ReadCount(io, timeout, 8);
          int len = count * 8;
          byte[] data = new byte[len];
          io.Read(data, 0, len, timeout);
          double[] array = new double[count];
          Buffer.BlockCopy(data, 0, array, 0, len);
          return array;
      }

      /// <summary>
      /// Reads exactly count bytes and decodes them as ASCII. The string is not cut at a
      /// terminator.
      /// </summary>
      public static string ReadLenString(SerialIO io, TimeSpan timeout, int count)
      {
          byte[] data = new byte[count];
          io.Read(data, 0, count, timeout);
          return Encoding.ASCII.GetString(data);
      }
      /// <summary>
      /// Collects bytes one at a time until the accumulated text equals "OK".
      /// </summary>
      public static string ReadOkString(SerialIO io, TimeSpan timeout)
      {
          var answer = String.Empty;
          do
          {
              byte data = io.ReadByte(timeout);
              answer += ((char)data).ToString();
          }
          while (answer != "OK");
          return answer;
      }

      public static object ReadString(SerialIO io, TimeSpan timeout)
      {
          int count = ReadCount(io, timeout, 1);
          return DataConvert.ReadLenString(io, timeout, count);
      }

      /// <summary>
      /// Reads until the line feed byte 0x0A. The terminator is not included, and each byte is
      /// mapped straight to a char.
      /// </summary>
      public static string ReadCRString(SerialIO io, TimeSpan timeout)
      {
          var value = String.Empty;
          while (true)
          {
              byte data = io.ReadByte(timeout);
              if (data == '\x0A')
                  break;
              value += ((char)data).ToString();
          }
          return value;
      }
      /// <summary>
      /// Reads until a zero byte, which is not included in the result.
      /// </summary>
      public static string ReadCString(SerialIO io, TimeSpan timeout)
      {
          var value = String.Empty;
          while (true)
          {
              byte data = io.ReadByte(timeout);
              if (data == '\x00')
                  break;
              value += ((char)data).ToString();
          }
          return value;
      }

      public static object ReadWait(SerialIO io, TimeSpan timeout)
      {
          return new Wait(io.ReadInt(timeout));
      }

      /// <summary>
      /// The values follow declaration order, from End = 0 through Error = 8. These are the tag
      /// bytes on the wire, so reordering the members changes the protocol.
      /// </summary>
      public enum ValueID
      {
          End, U8, U16, U32, Float, Double, String, Wait, Error
      }
  }
}
