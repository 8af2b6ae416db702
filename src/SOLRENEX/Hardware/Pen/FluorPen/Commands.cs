/*
 * Implements the FluorPen-specific serial exchanges. Each helper writes a two-letter ASCII request
 * to the SerialIO and reads the reply in that request's format, all inside lock(io), so a request
 * and its reply never interleave with another thread's traffic on the same port. DI returns the
 * raw packet stream, GP lists the protocols the pen reports, RP starts one protocol and checks for
 * an OK reply, and MC combines two general pen queries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;

using SOLRENEX;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen.FluorPen
{    
    using Utils.Loggers;
    public static class Commands
    {
        static ILogger logger = Logger.GetLogger(typeof(Commands));

        /// <summary>
        /// Конструкции команд с синхронизацией
        /// DI - несколько пакетов с данными, признак конца конец - нулевой байт. (состав пакета: [байт пакета][данные в пакете])
        /// GP - список строк с данными.
        /// RP - проверка ответа на строку ?
        /// </summary>
        public static byte[] DI(SerialIO io, TimeSpan timeout) //DI = 44 4F
        {
            lock (io)
            {
                var dataSend = Encoding.ASCII.GetBytes("DI");
                io.Write(dataSend, 0, dataSend.Length);


                List<byte> array = new List<byte>();
                // Each packet is a tag byte, a length byte and that many data bytes. A zero tag
                // ends the stream and is kept in the result, so 01 03 'a' 'b' 'c' 00 comes back as
                // those six bytes unchanged.
                while (true)
                {
                    byte pack = io.ReadByte(timeout);
                    array.Add(pack);

                    if (pack == 0)
                        break;

                    byte length = io.ReadByte(timeout);
                    array.Add(length);

                    byte[] text = new byte[length];
                    io.Read(text, 0, length, timeout);
                    array.AddRange(text);                    
                }

                return array.ToArray();       
            }
        }
        
        public static int MC(SerialIO io, TimeSpan timeout) 
        {
            lock (io) 
            {
                // Both reads run under one lock. C# locks are reentrant, so the nested helpers may
                // lock io again without blocking. The result is size minus last: 65536 and 1000
                // give 64536.
                var size = SOLRENEX.Hardware.Pen.Commands.MS(io, timeout);
                var last = SOLRENEX.Hardware.Pen.Commands.ML(io, timeout);
                return size - last;
            }
        }

        public static Protocol[] GP(SerialIO io, TimeSpan timeout) //GP = 47 50; "GP"
        {
            lock (io)
            {
                List<Protocol> result = new List<Protocol>();

                var dataSend = Encoding.ASCII.GetBytes("GP");
                io.Write(dataSend, 0, dataSend.Length);

                while (true)
                {
                    // Each entry is a command character followed by a name read with ReadCString.
                    // A zero byte in place of the character ends the list, so an immediate zero
                    // yields an empty array.
                    int tempByte = io.ReadByte(timeout);
                    if (tempByte <= 0) break;
                    char command = (char)tempByte; 
                    string name = DataConvert.ReadCString(io, timeout);
                    result.Add(new Protocol(name, command));
                }

                return result.ToArray();
            }
        }
        public static void RP(SerialIO io, Protocol protocol, TimeSpan timeout) //RP = 52 50;
        {
            lock (io)
            {
                string protocolString = "RP" + protocol.Command + '\0';	// Indicator plus command

                byte[] dataSend = Encoding.ASCII.GetBytes(protocolString);
                io.Write(dataSend, 0, dataSend.Length);

                // Sending protocol 'F' writes "RPF\0". The reply must equal "OK", ignoring case,
                // or the exception names the protocol.
                string responce = DataConvert.ReadOkString(io, timeout);

                if (!String.Equals(responce, "OK", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(string.Format("Command RP: {0} failed", protocol.Name));
                }
            }
        }
    }
}
