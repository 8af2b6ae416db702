/*
 * Implements the host side of the SpectraPen exchanges on a SerialIO. DI sends a plain text
 * request and reads a zero-terminated reply. SPC sends a command code with tagged values and reads
 * tagged values back until an End tag. If the first value is a Wait, SPC sleeps for the requested
 * time and sends the command again. Both DI and SPC lock on the io object, so their exchanges
 * never overlap.
 */
using System;
using SOLRENEX.ServiceModel.IO.Serial;
using System.Threading;
using System.Collections.Generic;
using System.Text;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
  public static class Commands
  {
      public static String DI(SerialIO io, TimeSpan timeout)
      {
          lock (io)
          {
              var cmd = Encoding.ASCII.GetBytes("DI");
              io.Write(cmd, 0, cmd.Length);
              // The reply is read up to its zero byte.
              return DataConvert.ReadCString(io, timeout);
          }
      }

      /// <param name="progress">Accept process in %</param>
      public static object[] SPC(SerialIO io, String command, object[] data, Progress progress = null)
      {
          lock (io)
          {
              // Repeats until the device answers with something other than a leading Wait.
              while (true)
              {
                  SendCommand(io, command, data);
                  // Waits 100 ms after sending before reading. The answer is then read with a
                  // fixed 1-second timeout, not the command's own Timeout.
                  Thread.Sleep(100);
                  var answer = ReadAnswer(io, new TimeSpan(0, 0, 1));
                  if (answer.Length > 0 && (answer[0] is DataConvert.Wait))
                  {
                      var sleep = answer[0] as DataConvert.Wait;
                      if (sleep.msec != 0)
                      {
                          // The wait is done in 100 ms steps, and any remainder below 100 ms is
                          // dropped. Example: 250 ms gives 2 steps, reports 0 and 50, then 100,
                          // and sleeps 200 ms in total.
                          int times = sleep.msec / 100;
                          for (int i = 0; i < times; i++)
                          {
                              if(progress != null)
                                  progress((int)(0.5 + 100f * i / times));
                              Thread.Sleep(100);
                          }
                          if(progress != null)
                            progress(100);
                      }
                  }
                  else
                  {
                      // Any answer that does not start with a Wait is returned as is, even when it
                      // is empty or contains Error values.
                      return answer;
                  }
              }
          }
      }

      /// <summary>
      /// Sends the ASCII command code, then each data value encoded by DataConvert.ConvertToByte. A
      /// zero byte is appended only when data is not null. Example: "XY" with one ushort 5 on a
      /// little-endian machine sends 'X' 'Y', 02, 01 00 00 00, 05 00, 00.
      /// </summary>
      private static void SendCommand(SerialIO io, String command, object[] data)
      {
          var buffer = new List<byte>();
          buffer.AddRange(Encoding.ASCII.GetBytes(command));
          if (data != null)
          {
              for (int i = 0; i < data.Length; i++)
              {
                  var bytes = DataConvert.ConvertToByte(data[i]);
                  buffer.AddRange(bytes);
              }
              buffer.Add((byte)0);
          }
          io.Write(buffer.ToArray(), 0, buffer.Count);
      }

      /// <summary>
      /// Reads a tag byte, then the value that follows it, and repeats until the End tag. An
      /// unknown tag throws, and the values already read are lost.
      /// </summary>
      private static object[] ReadAnswer(SerialIO io, TimeSpan timeout)
      {
          var list = new List<object>();
          while (true)
          {
              switch ((DataConvert.ValueID)io.ReadByte(timeout))
              {
                  case DataConvert.ValueID.End:
                      return list.ToArray();
                  case DataConvert.ValueID.Error:
                      list.Add(DataConvert.ReadError(io, timeout));
                      break;
                  case DataConvert.ValueID.U8:
                      list.Add(DataConvert.ReadU8(io, timeout));
                      break;
                  case DataConvert.ValueID.U16:
                      list.Add(DataConvert.ReadU16(io, timeout));
                      break;
                  case DataConvert.ValueID.U32:
                      list.Add(DataConvert.ReadU32(io, timeout));
                      break;
                  case DataConvert.ValueID.Float:
                      list.Add(DataConvert.ReadFloat(io, timeout));
                      break;
                  case DataConvert.ValueID.Double:
                      list.Add(DataConvert.ReadDouble(io, timeout));
                      break;
                  case DataConvert.ValueID.String:
                      list.Add(DataConvert.ReadString(io, timeout));
                      break;
                  case DataConvert.ValueID.Wait:
                      list.Add(DataConvert.ReadWait(io, timeout));
                      break;
                  default:
                      throw new Exception("Can not read ID");
              }
          }
      }

      /// <summary>
      /// Receives a percentage from 0 to 100, computed in SPC.
      /// </summary>
      public delegate void Progress(int percent);

      // type tags of the answer values, as DataConvert.ValueID reads them
      public enum DataFlags
      {
          /// <summary>
          /// The names SINGLE_ARRAY and SINGLE_VALUE share the value of ValueID.Float, so that
          /// value alone cannot tell which of the two was meant.
          /// </summary>
          ASCIIZ = DataConvert.ValueID.U16,
          SCOPE = DataConvert.ValueID.U32,
          SINGLE_ARRAY = DataConvert.ValueID.Float,
          SINGLE_VALUE = DataConvert.ValueID.Float,
          CONST_TABLE = DataConvert.ValueID.Double,
          PROTOCOL = DataConvert.ValueID.String,
          WAIT_PAR = DataConvert.ValueID.Wait
      }
  }
}
