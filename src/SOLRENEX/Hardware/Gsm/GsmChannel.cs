/*
 * Drives a GSM modem over a serial port with text AT commands. In Commands, ExecCommand writes a
 * line, ReadResponse collects the reply byte by byte until a known terminator, and ERROR or NO
 * CARRIER replies become a GsmException. Each public method locks the SerialIO and parses the
 * reply into a number, flag, text or list. GsmChannel offers the same operations as query commands
 * on a Channel with a GsmProcessor and unpacks their first answer values, and GsmConst holds the
 * reply terminators.
 */
namespace SOLRENEX.Hardware.Gsm {
    using SOLRENEX.ServiceModel;
    using SOLRENEX.ServiceModel.IO;
    using SOLRENEX.ServiceModel.IO.Serial;
    using SOLRENEX.Utils.Loggers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    public static class Commands {
        private static object locker = new object();

        public static int GetSignalStrength(SerialIO io, TimeSpan timeout)
        {
            // Locking on io makes concurrent calls on the same port take turns, so one command's
            // reply is not read by another.
            lock (io)
            {
                string request = "AT+CSQ";
                string res = ExecCommand(io, request, timeout, "Problem with getting signal strength");
                int signalStrength = 0;
                // The first run of digits wins, e.g. "\r\n+CSQ: 23,99\r\n\r\nOK\r\n" gives 23; a
                // reply without digits gives 0.
                int.TryParse(Regex.Match(res, @"\d+").Value, out signalStrength);
                return signalStrength;
            }
        }

        public static int GetPhoneStatus(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                string request = string.Format("AT+CPAS");
                string res = ExecCommand(io, request, timeout, "No phone connected");
                string status = Regex.Match(res, @"\d+").Value;
                int actualStatus = 1;
                int.TryParse(status, out actualStatus);
                return actualStatus;
            }
        }

        public static int GetBalance(SerialIO io, TimeSpan timeout, string code)
        {
            lock (io)
            {
                // The code is passed through StripControl, so it cannot close the quoted argument
                // or end the line.
                string request = string.Format("AT+CUSD=1,\"{0}\"", StripControl(code));
                string res = ExecCommand(io, request, timeout, "No balance message received");
                // ExecCommand returns the modem's first reply; after one second a second reply is
                // read, and the number is taken from that one.
                Thread.Sleep(TimeSpan.FromSeconds(1));
                res = ReadResponse(io, timeout);
                int balance = 0;
                // Digits are searched from the first double quote on, so any numbers before the
                // quote are ignored; no digits give 0.
                int.TryParse(Regex.Match(res.Substring(res.IndexOf('\"')), @"\d+").Value, out balance);
                return balance;
            }
        }

        public static string GetAlertModes(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                string request = string.Format("AT+CALM=?");
                return ExecCommand(io, request, timeout, "No phone connected");
            }
        }

        public static string SetAlertMode(SerialIO io, TimeSpan timeout, int mode)
        {
            lock (io)
            {
                // Modes outside 0 to 4, e.g. 5, throw GsmException before anything is written to
                // the port.
                if (mode < 0 || mode > 4)
                {
                    throw new GsmException(string.Format("Wrong alert mode range <0;4> actual:{0}", mode));
                }
                string request = string.Format("AT+CALM={0}", mode);
                return ExecCommand(io, request, timeout, "No phone connected");
            }
        }

        public static string[] GetCapabilities(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                string request = string.Format("AT+GCAP");
                string res = ExecCommand(io, request, timeout, "No phone connected");
                // Adding 6 skips "GCAP: ", and the text is then cut at the next carriage return,
                // e.g. "+GCAP: +CGSM,+FCLASS\r\n" becomes "+CGSM,+FCLASS", then "CGSM,FCLASS",
                // then two entries.
                res = res.Substring(res.IndexOf("GCAP: ") + 6);
                res = res.Substring(0, res.IndexOf("\r"));
                res = res.Replace("+", string.Empty);
                return res.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public static bool SetFactoryDefaults(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                string request = string.Format("AT&F");
                string res = ExecCommand(io, request, timeout, "No phone connected");
                // ERROR and NO CARRIER already threw in ExecCommand, so false here means the reply
                // stopped on the "> " prompt or ",15" instead of OK.
                return res.EndsWith(GsmConst.OK);
            }
        }

        /// <summary>
        /// Returns false when no byte arrives before the timeout; a partial reply
        /// (ResponseException) or an ERROR reply (GsmException) still propagates.
        /// </summary>
        public static bool TestPresent(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                string request = string.Format("AT");
                try
                {
                    ExecCommand(io, request, timeout, "No phone connected");
                    return true;
                }
                catch (NoResponseException)
                {
                    return false;
                }
            }
        }

        public static bool SetEcho(SerialIO io, TimeSpan timeout, bool echo)
        {
            lock (io)
            {
                string request = string.Format("ATE{0}", echo ? 1 : 0);
                string res = ExecCommand(io, request, timeout, "Setting echo mode error");
                return res.EndsWith(GsmConst.OK);
            }
        }

        public static bool SetPinProtection(SerialIO io, TimeSpan timeout, bool enable, int[] pin)
        {
            lock (io)
            {
                string p = PinCode.ConvertToText(pin); 
                // The pin text is passed to PinCode.CheckPin before the AT+CLCK line is built,
                // with 1 to enable and 0 to disable the lock.
                PinCode.CheckPin(p);
                string request = string.Format("AT+CLCK=\"SC\",{0},\"{1}\"", enable ? "1" : "0", p);
                string res = ExecCommand(io, request, timeout, "Setting PIN protection error");
                return res.EndsWith(GsmConst.OK);
            }
        }

        public static bool GetPinProtection(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                string request = string.Format("AT+CPIN?");
                string res = ExecCommand(io, request, timeout, "CPIN command error");
                // GetPinProtection and GetSimReady send the same AT+CPIN? query and differ only in
                // the lowercased text they look for.
                return res.ToLower().Contains("sim pin");
            }
        }

        public static bool EnterPin(SerialIO io, TimeSpan timeout, int[] pin)
        {
            lock (io)
            {
                string p = PinCode.ConvertToText(pin); 
                string request = string.Format("AT+CPIN=\"{0}\"", p);
                Thread.Sleep(100);
                string res = ExecCommand(io, request, timeout, "Wrong pin");
                return res.EndsWith(GsmConst.OK);
            }
        }

        public static bool GetSimReady(SerialIO io, TimeSpan timeout)
        {
            lock (io)
            {
                string request = string.Format("AT+CPIN?");
                string res = ExecCommand(io, request, timeout, "CPIN command error");
                return res.ToLower().Contains("ready");
            }
        }

        public static bool SetMsgFormat(SerialIO io, TimeSpan timeout, int mode)
        {
            lock (io)
            {
                string request = string.Format("AT+CMGF={0}", mode);
                string res = ExecCommand(io, request, timeout, "Failed to set message format");
                return res.EndsWith(GsmConst.OK);
            }
        }

        /// <summary>
        /// Two steps: the number line is answered with the "\r\n&gt; " prompt, where ReadResponse
        /// stops, and then the subject and body are written as "subject : body" followed by
        /// character 26.
        /// </summary>
        public static bool SendSMS(SerialIO io, TimeSpan timeout, string phone, string subject, string body)
        {
            lock (io)
            {
                // The phone number is stripped of quotes, line breaks and character 26, so it
                // cannot end the quoted argument or the line early.
                string request = string.Format("AT+CMGS=\"" + StripControl(phone) + "\"");
                string res = ExecCommand(io, request, timeout, "Failed to accept phone number or phone locked");
                logger.Debug("receive: {0}", res);
                Thread.Sleep(100);
                // ExecCommand adds a carriage return after character 26, and a final reply ending
                // in OK counts as sent.
                request = subject + " : " + body + char.ConvertFromUtf32(26);

                res = ExecCommand(io, request, timeout, "Failed to send message");
                logger.Debug("receive: {0}", res);
                return res.EndsWith(GsmConst.OK);
            }
        }

        private static string StripControl(string value)
        {
            // Null passes through unchanged.
            if (value == null)
            {
                return value;
            }
            return value.Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(char.ConvertFromUtf32(26), string.Empty);
        }

        private static string ExecCommand(SerialIO io, string command, TimeSpan timeout, string errorMessage)
        {
            // Input is reset before each write, then the command is sent as ASCII with a carriage
            // return and read after a 100 ms pause.
            io.Reset();
            byte[] c = (Encoding.ASCII.GetBytes(command + "\r"));
            io.Write(c, 0, c.Length);
            Thread.Sleep(100);
            string res = ReadResponse(io, timeout);

            // The exception names the command and the caller's message, so GsmException tells
            // which step failed.
            if (res.EndsWith(GsmConst.NO_CARRIER) || res.EndsWith(GsmConst.ERROR))
            {
                throw new GsmException(string.Format("Problem with command '{0}': {1}", command, errorMessage));
            }
            return res;
        }
        private static ILogger logger = Utils.Loggers.Logger.GetLogger(typeof(Commands));

        /// <summary>
        /// Appends one byte at a time until the text ends with OK, ERROR, NO CARRIER, the "\r\n&gt;
        /// " prompt or ",15".
        /// </summary>
        private static string ReadResponse(SerialIO io, TimeSpan timeout)
        {
            string res = (string.Empty);
            do
            {
                try
                {
                    // Each byte gets the full timeout, so a slow but steady reply can take longer
                    // than timeout in total.
                    int b = io.ReadByte(timeout);
                    res += (((char)b).ToString());
                }
                catch (Exception ex)
                {
                    logger.Debug(ex.Message);
                    // Any read failure ends the reply: with some text it is a ResponseException,
                    // and with none a NoResponseException, which TestPresent turns into false.
                    if (res.Length > 0)
                    {
                        throw new ResponseException("Response received is incomplete");
                    }
                    else
                    {
                        throw new NoResponseException("No data received");
                    }
                }
            } while (!res.EndsWith(GsmConst.OK) && !res.EndsWith("\r\n> ") && !res.EndsWith(GsmConst.ERROR) && !res.EndsWith(",15") && !res.EndsWith(GsmConst.NO_CARRIER));
            return res;
        }
    }

    /// <summary>
    /// Each method builds its command object, waits for the answer with Query, and casts Answer
    /// entries, so the answer must hold values of the cast types in that order.
    /// </summary>
    public class GsmChannel : Channel<Command, GsmProcessor>, IGsm, IModule
    {
        public GsmChannel(ITransport transport)
            : base(transport, 256)
        {

        }

        public void SendSMS(string phone, string subject, string body)
        {
            CommandSendSMS c = new CommandSendSMS(phone, subject, body);
            Command res = Query(c);
            // Answer[0] is the success flag and Answer[1] the error text that becomes the
            // exception message.
            if (! (bool)(res.Answer[0]))
            {
                throw new Exception((string)(res.Answer[1]));
            }
        }

        public bool TestPresent()
        {
            CommandTestPresent c = new CommandTestPresent();
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public int GetSignalStrength()
        {
            CommandGetSignalStrength c = new CommandGetSignalStrength();
            Command res = Query(c);
            return (int)res.Answer[0];
        }

        public int GetPhoneStatus()
        {
            CommandGetPhoneStatus c = new CommandGetPhoneStatus();
            Command res = Query(c);
            return (int)res.Answer[0];
        }

        public bool EnterPin(int[] pin)
        {
            CommandEnterPin c = new CommandEnterPin(pin);
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public bool SetAlertMode(int mode)
        {
            CommandSetAlertMode c = new CommandSetAlertMode(mode);
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public string GetAlertModes()
        {
            CommandGetAlertModes c = new CommandGetAlertModes();
            Command res = Query(c);
            return (string)res.Answer[0];
        }

        public int GetBalance(string code)
        {
            CommandGetBalance c = new CommandGetBalance(code);
            Command res = Query(c);
            return (int)res.Answer[0];
        }

        public string[] GetCapabilities()
        {
            CommandGetCapabilities c = new CommandGetCapabilities();
            Command res = Query(c);
            return (string[])res.Answer[0];
        }
        
        public bool SetFactoryDefaults()
        {
            CommandSetFactoryDefaults c = new CommandSetFactoryDefaults();
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public bool SetPinProtection(int[] pin, bool enable)
        {
            CommandSetPinProtection c = new CommandSetPinProtection(pin, enable);
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public bool GetPinProtection()
        {
            CommandGetPinProtection c = new CommandGetPinProtection();
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public bool GetSimReady()
        {
            CommandGetSimReady c = new CommandGetSimReady();
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public bool SetMessageFormat(int mode)
        {
            CommandSetMessageFormat c = new CommandSetMessageFormat(mode);
            Command res = Query(c);
            return (bool)res.Answer[0];
        }

        public bool SetEcho(bool echo)
        {
            CommandSetEcho c = new CommandSetEcho(echo);
            Command res = Query(c);
            return (bool)res.Answer[0];
        }
    }

    /// <summary>
    /// Terminators carry CR LF on both sides, so a reply matches only when the whole line is the
    /// last thing received.
    /// </summary>
    class GsmConst
	{
	    public const string OK = "\r\nOK\r\n";
	    public const string ERROR = "\r\nERROR\r\n";
        public const string NO_CARRIER = "\r\nNO CARRIER\r\n";
	    /// <summary>
	    /// Allows an optional leading plus, then at least six digits, parentheses, slashes, dots,
	    /// spaces or hyphens, so "12345" fails for being too short.
	    /// </summary>
	    public const string PHONE_REGEX = "^[+]?[()/0-9. -]{6,}$"; 
	}
}
