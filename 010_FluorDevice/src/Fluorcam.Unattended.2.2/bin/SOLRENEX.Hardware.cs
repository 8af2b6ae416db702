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
            lock (io)
            {
                string request = "AT+CSQ";
                string res = ExecCommand(io, request, timeout, "Problem with getting signal strength");
                int signalStrength = 0;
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
                string request = string.Format("AT+CUSD=1,\"{0}\"", StripControl(code));
                string res = ExecCommand(io, request, timeout, "No balance message received");
                Thread.Sleep(TimeSpan.FromSeconds(1));
                res = ReadResponse(io, timeout);
                int balance = 0;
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
                return res.EndsWith(GsmConst.OK);
            }
        }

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

        public static bool SendSMS(SerialIO io, TimeSpan timeout, string phone, string subject, string body)
        {
            lock (io)
            {
                string request = string.Format("AT+CMGS=\"" + StripControl(phone) + "\"");
                string res = ExecCommand(io, request, timeout, "Failed to accept phone number or phone locked");
                logger.Debug("receive: {0}", res);
                Thread.Sleep(100);
                request = subject + " : " + body + char.ConvertFromUtf32(26);

                res = ExecCommand(io, request, timeout, "Failed to send message");
                logger.Debug("receive: {0}", res);
                return res.EndsWith(GsmConst.OK);
            }
        }

        private static string StripControl(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\"", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(char.ConvertFromUtf32(26), string.Empty);
        }

        private static string ExecCommand(SerialIO io, string command, TimeSpan timeout, string errorMessage)
        {
            io.Reset();
            byte[] c = (Encoding.ASCII.GetBytes(command + "\r"));
            io.Write(c, 0, c.Length);
            Thread.Sleep(100);
            string res = ReadResponse(io, timeout);

            if (res.EndsWith("\r\nNO CARRIER\r\n") || res.EndsWith("\r\nERROR\r\n"))
            {
                throw new GsmException(string.Format("Problem with command '{0}': {1}", command, errorMessage));
            }
            return res;
        }
        private static ILogger logger = Utils.Loggers.Logger.GetLogger(typeof(Commands));

        private static string ReadResponse(SerialIO io, TimeSpan timeout)
        {
            string res = (string.Empty);
            do
            {
                try
                {
                    int b = io.ReadByte(timeout);
                    res += (((char)b).ToString());
                }
                catch (Exception ex)
                {
                    logger.Debug(ex.Message);
                    if (res.Length > 0)
                    {
                        throw new ResponseException("Response received is incomplete");
                    }
                    else
                    {
                        throw new NoResponseException("No data received");
                    }
                }
            } while (!res.EndsWith("\r\nOK\r\n") && !res.EndsWith("\r\n> ") && !res.EndsWith("\r\nERROR\r\n") && !res.EndsWith(",15") && !res.EndsWith("\r\nNO CARRIER\r\n"));
            return res;
        }
    }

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

    class GsmConst
	{
	    public const string OK = "\r\nOK\r\n";
	    public const string ERROR = "\r\nERROR\r\n";
        public const string NO_CARRIER = "\r\nNO CARRIER\r\n";
	    public const string PHONE_REGEX = "^[+]?[()/0-9. -]{6,}$"; 
	}
}
namespace SOLRENEX.Hardware.Gsm.Fake {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SOLRENEX.ServiceModel;
    using SOLRENEX.ServiceModel.IO;
    using SOLRENEX.Hardware.Pen;

    public class FakePhone
    {
        public float SignalStrength
        {
            get
            {
                return (float)(rand.Next(10, 29) + 0.99);
            }
            private set
            {
            }
        }

        public byte ActualStatus { get; private set; }

        public int SentSMS { get; set; }

        public bool PinLocked { get; private set; }

        private int[] Pin { get; set; }

        public byte MessageMode { get; private set; }

        private bool simProtection;

        public bool SimProtection
        {
            get
            {
                return simProtection;
            }
            private set
            {
                simProtection = value;
                if (!value)
                {
                    Pin = new int[] { };
                }
            }
        }

        public FakePhone()
        {
            SimProtection = false;
            PinLocked = false;
            ActualStatus = 0;
        }

        public FakePhone(int[] pinCode)
        {
            PinCode.CheckPin(pinCode);
            Pin = pinCode;
            SimProtection = true;
            PinLocked = true;
        }

        public void SetMessageMode(byte mode)
        {
            if (mode == 1 || mode == 0)
            {
                MessageMode = mode;
            }
        }

        public bool EnterPin(int[] pin)
        {
            if (Pin.Length != pin.Length)
            {
                return false;
            }

            bool match = true;
            for (int i = 0; i < Pin.Length; ++i)
            {
                if (Pin[i] != pin[i])
                {
                    match = false; break;
                }
            }

            if (PinLocked)
            {
                PinLocked = !match;
            }
            return match;
        }

        public void SetSimProtection(bool enable, int[] pin)
        {
            // if protection enabled, verify
            if (SimProtection && EnterPin(pin))
            {
                SimProtection = enable;
                if (!enable)
                {
                    PinLocked = false;
                }
            }
            else
            {
                try
                {
                    PinCode.CheckPin(pin);
                    SimProtection = enable;
                    Pin = pin; PinLocked = false;
                }
                catch { }
            }
        }

        Random rand = new Random();
    }

    public class FakeModem : FakePhone
    {
        public bool Echo { get; set; }

        public List<string> Capabilities { get; private set; }

        public FakeModem()
            : base()
        {
            Init();
        }

        public FakeModem(int[] pin)
            : base(pin)
        {
            Init();
        }

        private void Init()
        {
            Echo = true;
            Capabilities = new List<string>{ "CGSM", "FCLASS"};
        }
    }

    public class GsmFakeTransport : Module, ITransport
    {
        // simple buffer to avoid garbage
        const int BUFFER_SIZE = 4096;

        ByteBuffer outputBuffer = new ByteBuffer(BUFFER_SIZE);
        ByteBuffer inputBuffer = new ByteBuffer(BUFFER_SIZE);
        object locker = new object();

        public event TransportReceiveHandler OnReceive;

        SimCommand cmd = null;

        FakeModem fakeModem;

        public GsmFakeTransport()
        {
            fakeModem = new FakeModem();     
        }

        public GsmFakeTransport(int[] pin)
        {
            fakeModem = new FakeModem(pin);
        }

        public void Send(byte[] data)
        {
            lock (locker)
            {
                inputBuffer.Put(data);
                inputBuffer.Flip();

                // analyze command and prepare Command class
                if (cmd == null && inputBuffer.Remaining >= 2)
                {
                    string cmdText = SimCommand.ReadCommand(inputBuffer);

                    // parse commands
                    if (cmdText == "AT")
                        cmd = new SimAT(cmdText, fakeModem);
                    else if (cmdText == "AT+CSQ")
                        cmd = new SimCSQ(cmdText, fakeModem);
                    else if (cmdText == "AT+GCAP")
                        cmd = new SimGCAP(cmdText, fakeModem);
                    else if (cmdText == "AT+CPAS")
                        cmd = new SimCPAS(cmdText, fakeModem);
                    else if (cmdText == "AT&F")
                        cmd = new SimF(cmdText, fakeModem);
                    else if (cmdText.StartsWith("ATE"))
                        cmd = new SimATE(cmdText, fakeModem);
                    else if (cmdText.StartsWith("AT+CMGS"))
                        cmd = new SimCMGS(cmdText, fakeModem);
                    else if (cmdText.StartsWith("AT+CMGF"))
                        cmd = new SimCMGF(cmdText, fakeModem);
                    else if (cmdText.StartsWith("AT+CPIN"))
                        cmd = new SimCPIN(cmdText, fakeModem);
                    else if (cmdText.StartsWith("AT+CLCK"))
                        cmd = new SimCLCK(cmdText, fakeModem);
                    else
                    {
                        outputBuffer.PutText("\r\nERROR\r\n");
                    }
                }

                if (cmd != null)
                {
                    cmd.Execute(inputBuffer, outputBuffer);
                    if (cmd.IsDone())
                    {
                        cmd = null;
                    }
                }

                inputBuffer.Clear();

                // check if any data to send
                if (outputBuffer.Pos != 0)
                {
                    Invoke();
                }
            }
        }

        protected void Invoke()
        {
            outputBuffer.Flip();
            if (OnReceive != null)
                OnReceive(this, outputBuffer);

            outputBuffer.Compact();
        }
        
        class SimAT : SimCommand
        {
            public SimAT(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }
                outputBuffer.PutText("\r\nOK\r\n");
                done = true;
            }
        }

        class SimATE : SimCommand
        {
            public SimATE(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }

                switch (cmdText)
                {
                    case "ATE0":
                        fakeModem.Echo = false;
                        break;
                    case "ATE1":
                        fakeModem.Echo = true;
                        break;
                    default:
                        SetError(this, outputBuffer);
                        return;
                }
                SetOK(this, outputBuffer);
            }
        }
        
        class SimCMGF : SimCommand
        {
            public SimCMGF(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }

                if (cmdText.EndsWith("=1") || cmdText.EndsWith("=0"))
                {
                    fakeModem.SetMessageMode(cmdText.EndsWith("1") ? (byte)1 : (byte)0);
                    SetOK(this, outputBuffer);
                }
                else
                {
                    SetError(this, outputBuffer);
                }
            }
        }

        class SimCMGS : SimCommand
        {
            string phone = string.Empty, message = string.Empty;

            public SimCMGS(string cmdText, FakeModem fakePhone) : base(cmdText, fakePhone) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }
                if (fakeModem.PinLocked)
                {
                    SetError(this, outputBuffer);
                    return;
                }

                if (phone == string.Empty)
                {
                    try
                    {
                        phone = cmdText.Substring(cmdText.IndexOf("\"") + 1, cmdText.LastIndexOf("\"") - cmdText.IndexOf("\"") - 1);
                        if (phone.Length == 9)
                        {
                            outputBuffer.PutText("\r\n> ");
                            return; // waiting for body
                        }
                    }
                    catch { }
                    SetError(this, outputBuffer);
                }
                else
                {
                    try
                    {
                        byte[] msg = ReadMessage(inputBuffer);
                        string text = Encoding.ASCII.GetString(msg);
                        outputBuffer.PutText(string.Format("\r\n+CMGS: {0}\r\n", (++fakeModem.SentSMS).ToString()));
                        SetOK(this, outputBuffer);
                    }
                    catch
                    {
                        SetError(this, outputBuffer);
                    }
                }
            }

            private byte[] ReadMessage(ByteBuffer buffer)
            {
                if (!Encoding.ASCII.GetString(buffer.Data).Contains(char.ConvertFromUtf32(26)))
                    throw new Exception("Wrong SMS format");

                List<byte> data = new System.Collections.Generic.List<byte>();

                byte b;
                while ((b = buffer.ReadByte()) != 26)
                {
                    data.Add(b);
                }

                return data.ToArray();
            }
        }

        class SimCPIN : SimCommand
        {
            public SimCPIN(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }

                if (cmdText.EndsWith("CPIN?"))
                {
                    outputBuffer.PutText(string.Format("\r\n+CPIN: {0}\r\n", fakeModem.PinLocked ? "SIM PIN" : "READY"));
                    SetOK(this, outputBuffer);
                }
                else if (cmdText.Contains("CPIN=\"") && cmdText.EndsWith("\""))
                {
                    try
                    {
                        int[] code = PinCode.ConvertToInt(cmdText.Substring(cmdText.IndexOf("\"") + 1, cmdText.LastIndexOf("\"") - cmdText.IndexOf("\"") - 1));
                        PinCode.CheckPin(code);
                        if (fakeModem.EnterPin(code))
                        {
                            SetOK(this, outputBuffer);
                        }
                        else
                        {
                            throw new Exception("Wrong SIM PIN");
                        }
                    }
                    catch
                    {
                        SetError(this, outputBuffer);
                    }
                }
                else
                {
                    SetError(this, outputBuffer);
                }
            }
        }

        class SimCLCK : SimCommand
        {
            public SimCLCK(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }

                try
                {
                    string[] splitCmdText = cmdText.Split(new char[] { ',' });
                    if (splitCmdText.Length != 3)
                        throw new Exception();

                    if (splitCmdText[0].Substring(splitCmdText[0].IndexOf("\"") + 1, splitCmdText[0].LastIndexOf("\"") - splitCmdText[0].IndexOf("\"") - 1) != "SC")
                        throw new Exception();

                    int t;
                    if (!int.TryParse(splitCmdText[1], out t))
                        throw new Exception();

                    if (t != 0 && t != 1)
                        throw new Exception();

                    bool enable = t == 1 ? true : false;

                    splitCmdText[2] = splitCmdText[2].Replace("\"", string.Empty);
                    int[] pin = PinCode.ConvertToInt(splitCmdText[2]);
                    PinCode.CheckPin(pin);

                    if (fakeModem.SimProtection && !fakeModem.EnterPin(pin))
                        throw new Exception();

                    fakeModem.SetSimProtection(enable, pin);
                    SetOK(this, outputBuffer);
                }
                catch
                {
                    SetError(this, outputBuffer);
                }
            }
        }

        class SimGCAP : SimCommand
        {
            public SimGCAP(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }

                outputBuffer.PutText("\r\n+GCAP: ");

                for (int i = 0; i < fakeModem.Capabilities.Count; ++i)
                {
                    if (i != 0)
                    {
                        outputBuffer.PutText(",");
                    }

                    outputBuffer.PutText(string.Format("+{0}", fakeModem.Capabilities[i]));
                }
                outputBuffer.PutText("\r\n");
                SetOK(this, outputBuffer);
            }
        }
        
        class SimCPAS : SimCommand
        {
            public SimCPAS(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }
                outputBuffer.PutText(string.Format("\r\n+CPAS: {0}\r\n", fakeModem.ActualStatus.ToString()));
                SetOK(this, outputBuffer);
            }
        }

        class SimCSQ : SimCommand
        {
            public SimCSQ(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }
                outputBuffer.PutText(string.Format("\r\n+CSQ: {0}\r\n", fakeModem.SignalStrength.ToString().Replace(".", ",")));
                SetOK(this, outputBuffer);
            }
        }

        class SimF : SimCommand
        {
            public SimF(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem){}

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }
                SetOK(this, outputBuffer);
            }
        }
    }

    public abstract class SimCommand : Pen.SimCommand
    {
        protected string cmdText;
        protected FakeModem fakeModem;

        public SimCommand(string cmdText, FakeModem fakeModem)
        {
            this.cmdText = cmdText.ToUpper();
            this.fakeModem = fakeModem;
        }

        public static string ReadCommand(ByteBuffer inputBuffer)
        {
            string cmdText = string.Empty;
            char c;

            while ((c = (char)inputBuffer.ReadByte()) != 0x0D)
            {
                cmdText += c;
            }

            // flip buffer to allow read data again
            inputBuffer.Flip();
            return cmdText.ToUpper();
        }

        public static void CopyBufferData(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
        {
            byte[] data = new byte[inputBuffer.Remaining];
            Array.Copy(inputBuffer.Data, 0 , data, 0, inputBuffer.Remaining);
            outputBuffer.Put(data);
        }

        public static void SetError(SimCommand simCommand, ByteBuffer buffer)
        {
            buffer.PutText("\r\nERROR\r\n");
            simCommand.done = true;
        }

        public static void SetOK(SimCommand simCommand, ByteBuffer buffer)
        {
            buffer.PutText("\r\nOK\r\n");
            simCommand.done = true;
        }
    }
}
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

    public class GsmProcessor : Processor<Command>
    {
        private static ILogger logger = Logger.GetLogger(typeof(GsmProcessor));
        private SerialIO io;
        private object locker = new object();

        public GsmProcessor(ITransport transport)
            : base(transport)
        {
            io = new SerialIO(transport);
        }

        public override void Send(Command message)
        {
            Query(message, TimeSpan.FromSeconds(1));
        }

        public override Command Query(Command message, TimeSpan timeout)
        {
            lock (locker)
            {
                try
                {
                    message.Execute(io);
                    InvokeMessage(message);
                }
                catch (Exception ex)
                {
                    logger.Debug(ex.Message);
                    throw;
                }
                return message;
            }
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Stop()
        {
            base.Stop();
        }

        public override bool IsAnswer(Command query, Command answer)
        {
            return query == answer;
        }
    }

    public class PhoneNumber
    {

        public static void Verify(string phone)
        {
            Regex regex = new Regex(GsmConst.PHONE_REGEX, RegexOptions.IgnoreCase);
            if (!regex.Match(phone).Success)
            {
                throw new Exception(string.Format("Wrong phone format: {0}", phone));
            }
        }

        private static void CheckAreNumbers(string phone)
        {
            int digit;
            foreach (char c in phone)
            {
                if (!(int.TryParse(c.ToString(), out digit)))
                {
                    throw new Exception("Phone number not numbers");
                }
            }
        }
    }

    public static class PinCode
    {

        public static string ConvertToText(int[] pin)
        {
            CheckPin(pin);
            return string.Join(string.Empty, pin);
        }

        public static int[] ConvertToInt(string pin)
        {
            CheckPin(pin);
            return Convert(pin);
        }

        public static void CheckPin(int[] pin)
        {
            if (pin == null || pin.Length < 4 || pin.Length > 8)
            {
                throw new Exception("Wrong PIN code, await <4-8> numbers");
            }
        }

        public static void CheckPin(string pin)
        {
            if (pin == null || pin.Length < 4 || pin.Length > 8)
            {
                throw new Exception("Wrong PIN code, await <4-8> numbers");
            }
            Convert(pin);
        }

        private static int[] Convert(string pin)
        {
            List<int> res = new List<int>();
            int digit;
            foreach (char c in pin)
            {
                if (!int.TryParse(c.ToString(), out digit))
                {
                    throw new Exception(string.Format("Wrong symbol in PIN ({0})", c.ToString()));
                }
                res.Add(digit);
            }

            return res.ToArray();
        }
    }
}
namespace SOLRENEX.Hardware.Fmtp {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class Command
    {
        public ushort SeqID { get; private set; }
        public short CommandID { get; private set; }
        public object[] Data { get; private set; }

        public Command(short commandID)
        {
            this.SeqID = Fmtp.SeqID.Generate();
            this.CommandID = commandID;
            Data = new object[] {}; 
        }

        public Command(short commandID, params object[] data)
        {
            this.SeqID = Fmtp.SeqID.Generate();
            this.CommandID = commandID;
            Data = data;
        }

        public Command(short commandID, ushort seqID, params object[] data)
        {
            this.SeqID = seqID;
            this.CommandID = commandID;
            Data = data;
        }
    }
}
