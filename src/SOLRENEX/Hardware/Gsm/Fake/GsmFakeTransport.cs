/*
 * Simulates a GSM modem behind ITransport, so code that drives a modem with AT commands can run
 * without hardware. Send stores incoming bytes under a lock and reads one line ending in a
 * carriage return. It picks a SimCommand subclass by that line's text and lets the command write
 * echo and reply text into an output buffer, which OnReceive subscribers then receive. One
 * FakeModem holds the state the commands read and change: echo, PIN lock and protection, message
 * mode and the sent-message counter. A command that needs more input, such as AT+CMGS, stays
 * current across Send calls until it marks itself done.
 */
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
        /// <summary>
        /// The setter is empty. Each read draws a new value, rand.Next(10, 29) + 0.99, which is an
        /// integer from 10 to 28 plus 0.99; for example 17 gives 17.99.
        /// </summary>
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

        /// <summary>
        /// The setter is private and nothing in FakePhone assigns a value other than 0, so AT+CPAS
        /// always reports 0.
        /// </summary>
        public byte ActualStatus { get; private set; }

        public int SentSMS { get; set; }

        /// <summary>
        /// True while a PIN is required. The PIN constructor sets it, and a matching EnterPin or
        /// SetSimProtection clears it.
        /// </summary>
        public bool PinLocked { get; private set; }

        /// <summary>
        /// Holds the expected digits, or an empty array whenever protection has been turned off
        /// through the setter.
        /// </summary>
        private int[] Pin { get; set; }

        public byte MessageMode { get; private set; }

        private bool simProtection;

        public bool SimProtection
        {
            get
            {
                return simProtection;
            }
            // Turning protection off also replaces the stored PIN with an empty array, so a later
            // EnterPin matches only an empty input.
            private set
            {
                simProtection = value;
                if (!value)
                {
                    Pin = new int[] { };
                }
            }
        }

        /// <summary>
        /// Assigning SimProtection false here also gives Pin its empty array, so EnterPin never
        /// meets an unset Pin on an unprotected SIM.
        /// </summary>
        public FakePhone()
        {
            SimProtection = false;
            PinLocked = false;
            ActualStatus = 0;
        }

        /// <summary>
        /// The PIN is stored after PinCode.CheckPin accepts it, and the SIM stays locked until
        /// EnterPin receives the same digits.
        /// </summary>
        public FakePhone(int[] pinCode)
        {
            PinCode.CheckPin(pinCode);
            Pin = pinCode;
            SimProtection = true;
            PinLocked = true;
        }

        /// <summary>
        /// Any other value is ignored without an error and the previous mode is kept.
        /// </summary>
        public void SetMessageMode(byte mode)
        {
            if (mode == 1 || mode == 0)
            {
                MessageMode = mode;
            }
        }

        /// <summary>
        /// Compares the lengths, then each digit in turn; for example, stored {1,2,3,4} against
        /// {1,2,3,5} fails at index 3. A match unlocks a locked SIM and a mismatch keeps it locked.
        /// An unlocked SIM stays unlocked either way.
        /// </summary>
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

        /// <summary>
        /// If protection is on and the PIN matches, the new setting is applied; EnterPin has
        /// already unlocked the SIM, and disabling also clears the lock. Otherwise the PIN goes
        /// through PinCode.CheckPin. If that does not throw, the PIN becomes the stored one,
        /// protection is set to enable and the lock is cleared. An exception leaves the state
        /// unchanged.
        /// </summary>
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
                    // Pin is assigned after SimProtection, so when enable is false the setter's
                    // empty array is replaced by this pin.
                    Pin = pin; PinLocked = false;
                }
                catch { }
            }
        }

        /// <summary>
        /// Field initializers run before any constructor body, so SignalStrength works from the
        /// first read.
        /// </summary>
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

        /// <summary>
        /// Both constructors call this. Echo starts on, and the capability list gives the +GCAP
        /// items +CGSM and +FCLASS.
        /// </summary>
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

        /// <summary>
        /// Collects echo and reply text during a Send; Invoke then passes it on.
        /// </summary>
        ByteBuffer outputBuffer = new ByteBuffer(BUFFER_SIZE);
        /// <summary>
        /// Holds only the current Send's bytes, because it is cleared at the end of every Send.
        /// </summary>
        ByteBuffer inputBuffer = new ByteBuffer(BUFFER_SIZE);
        /// <summary>
        /// Send holds this lock for its whole body, so concurrent callers cannot interleave their
        /// use of the buffers or of cmd.
        /// </summary>
        object locker = new object();

        public event TransportReceiveHandler OnReceive;

        /// <summary>
        /// The command still waiting for input. It stays non-null between calls only when Execute
        /// returns without marking it done, as AT+CMGS does after its "&gt; " prompt.
        /// </summary>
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
                // Lets ReadCommand and Execute read the bytes just added.
                inputBuffer.Flip();

                // analyze command and prepare Command class
                if (cmd == null && inputBuffer.Remaining >= 2)
                {
                    // Parsing happens only when no command is waiting, so an SMS body goes
                    // straight to the pending AT+CMGS. Input shorter than two bytes is not parsed
                    // and is dropped by Clear below. Plain commands must match exactly, so
                    // "AT+CSQ?" gets ERROR, while the parameterised ones are matched by prefix.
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
                        // No command is created for unknown text, so only ERROR is written for
                        // this input.
                        outputBuffer.PutText(GsmConst.ERROR);
                    }
                }

                if (cmd != null)
                {
                    // After a prompt the command may not be done; it then stays in cmd and
                    // receives the next Send's data.
                    cmd.Execute(inputBuffer, outputBuffer);
                    if (cmd.IsDone())
                    {
                        cmd = null;
                    }
                }

                // Unread bytes are discarded here, so each Send must carry a whole command line or
                // a whole message body.
                inputBuffer.Clear();

                // check if any data to send
                if (outputBuffer.Pos != 0)
                {
                    // The event is raised only when some reply or echo text was written.
                    Invoke();
                }
            }
        }

        /// <summary>
        /// Flips the buffer before the handlers so they read the written text from its start, then
        /// compacts it before the next output is written.
        /// </summary>
        protected void Invoke()
        {
            outputBuffer.Flip();
            if (OnReceive != null)
                OnReceive(this, outputBuffer);

            outputBuffer.Compact();
        }
        
        class SimAT : SimCommand
        {
            /// <summary>
            /// The reply is the optional echo and OK.
            /// </summary>
            public SimAT(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }
                outputBuffer.PutText(GsmConst.OK);
                done = true;
            }
        }

        class SimATE : SimCommand
        {
            public SimATE(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem) { }

            /// <summary>
            /// Echo follows the setting in force before the change, so ATE0 is itself echoed. Any
            /// other text, such as ATE2, gives ERROR and leaves echo as it was.
            /// </summary>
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

                // "AT+CMGF=1" selects mode 1 and "AT+CMGF=0" mode 0. "AT+CMGF?" or "AT+CMGF=2"
                // gives ERROR.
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
            /// <summary>
            /// phone is empty until the first call extracts a number. That tells the second call to
            /// read the message body instead.
            /// </summary>
            string phone = string.Empty, message = string.Empty;

            public SimCMGS(string cmdText, FakeModem fakePhone) : base(cmdText, fakePhone) { }

            public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
            {
                if (fakeModem.Echo)
                {
                    CopyBufferData(inputBuffer, outputBuffer);
                }
                // This check runs on both calls, so a locked SIM gets ERROR both at the number and
                // at the body.
                if (fakeModem.PinLocked)
                {
                    SetError(this, outputBuffer);
                    return;
                }

                if (phone == string.Empty)
                {
                    try
                    {
                        // Takes the text between the first and last double quote;
                        // AT+CMGS="123456789" yields 123456789. Without quotes the length is -1 -
                        // (-1) - 1 = -1, so Substring throws and the command ends in ERROR.
                        phone = cmdText.Substring(cmdText.IndexOf("\"") + 1, cmdText.LastIndexOf("\"") - cmdText.IndexOf("\"") - 1);
                        // Only nine-character numbers are accepted. The command returns without
                        // being done, so the next Send brings the body.
                        if (phone.Length == 9)
                        {
                            outputBuffer.PutText("\r\n> ");
                            return; // waiting for body
                        }
                    }
                    catch { }
                    // Reached for a number of the wrong length and for a failed extraction.
                    SetError(this, outputBuffer);
                }
                else
                {
                    try
                    {
                        byte[] msg = ReadMessage(inputBuffer);
                        string text = Encoding.ASCII.GetString(msg);
                        // The counter is incremented before formatting, so the first message
                        // reports +CMGS: 1.
                        outputBuffer.PutText(string.Format("\r\n+CMGS: {0}\r\n", (++fakeModem.SentSMS).ToString()));
                        SetOK(this, outputBuffer);
                    }
                    catch
                    {
                        SetError(this, outputBuffer);
                    }
                }
            }

            /// <summary>
            /// The body ends with Ctrl+Z (byte 26). The whole Data array is searched for it first,
            /// and its absence throws, which gives ERROR. Then bytes are read up to the first 26,
            /// which is not included.
            /// </summary>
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

                // While locked the reply is +CPIN: SIM PIN, otherwise +CPIN: READY, followed by
                // OK.
                if (cmdText.EndsWith("CPIN?"))
                {
                    outputBuffer.PutText(string.Format("\r\n+CPIN: {0}\r\n", fakeModem.PinLocked ? "SIM PIN" : "READY"));
                    SetOK(this, outputBuffer);
                }
                else if (cmdText.Contains("CPIN=\"") && cmdText.EndsWith("\""))
                {
                    try
                    {
                        // For AT+CPIN="1234" the digits 1234 are taken from between the quotes. A
                        // failed conversion or check, or a wrong PIN, throws and ends in ERROR.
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
                    // The expected form is AT+CLCK="SC",1,"1234". It has three comma-separated
                    // parts: facility "SC" in quotes, mode 0 (off) or 1 (on), and the PIN.
                    string[] splitCmdText = cmdText.Split(new char[] { ',' });
                    if (splitCmdText.Length != 3)
                        throw new Exception();

                    if (splitCmdText[0].Substring(splitCmdText[0].IndexOf("\"") + 1, splitCmdText[0].LastIndexOf("\"") - splitCmdText[0].IndexOf("\"") - 1) != "SC")
                        throw new Exception();

                    int mode;
                    if (!int.TryParse(splitCmdText[1], out mode))
                        throw new Exception();

                    if (mode != 0 && mode != 1)
                        throw new Exception();

                    bool enable = mode == 1 ? true : false;

                    splitCmdText[2] = splitCmdText[2].Replace("\"", string.Empty);
                    int[] pin = PinCode.ConvertToInt(splitCmdText[2]);
                    PinCode.CheckPin(pin);

                    // With protection on, the PIN must match, and this EnterPin also unlocks a
                    // locked SIM. SetSimProtection then matches the PIN again.
                    if (fakeModem.SimProtection && !fakeModem.EnterPin(pin))
                        throw new Exception();

                    // With protection off, this call stores the given PIN as the new one.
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

                // With the default capabilities the reply is "\r\n+GCAP: +CGSM,+FCLASS\r\n" and
                // then OK. A comma goes before every item except the first.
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
                // ActualStatus is always 0, so the reply is +CPAS: 0.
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
                // The decimal point is replaced by a comma; for example, 17.99 is reported as
                // "+CSQ: 17,99".
                outputBuffer.PutText(string.Format("\r\n+CSQ: {0}\r\n", fakeModem.SignalStrength.ToString().Replace(".", ",")));
                SetOK(this, outputBuffer);
            }
        }

        class SimF : SimCommand
        {
            public SimF(string cmdText, FakeModem fakeModem) : base(cmdText, fakeModem){}

            /// <summary>
            /// AT&amp;F resets no state; it only echoes and replies OK.
            /// </summary>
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

    /// <summary>
    /// Base class for the simulated commands. The inherited done flag, set through SetOK or
    /// SetError, tells Send when to drop the command.
    /// </summary>
    public abstract class SimCommand : Pen.SimCommand
    {
        protected string cmdText;
        protected FakeModem fakeModem;

        public SimCommand(string cmdText, FakeModem fakeModem)
        {
            // Upper-cased so comparisons such as "ATE0" or "CPIN?" also match input typed in lower
            // case.
            this.cmdText = cmdText.ToUpper();
            this.fakeModem = fakeModem;
        }

        /// <summary>
        /// Appends each byte as a char until a carriage return (0x0D), which is not kept; "at\r"
        /// returns "AT".
        /// </summary>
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

        /// <summary>
        /// Copies Remaining bytes starting at index 0 of Data. After ReadCommand's flip, this
        /// echoes the whole received line, carriage return included.
        /// </summary>
        public static void CopyBufferData(ByteBuffer inputBuffer, ByteBuffer outputBuffer)
        {
            byte[] data = new byte[inputBuffer.Remaining];
            Array.Copy(inputBuffer.Data, 0 , data, 0, inputBuffer.Remaining);
            outputBuffer.Put(data);
        }

        /// <summary>
        /// Writes the final ERROR and marks the command done, so Send clears cmd.
        /// </summary>
        public static void SetError(SimCommand simCommand, ByteBuffer buffer)
        {
            buffer.PutText(GsmConst.ERROR);
            simCommand.done = true;
        }

        /// <summary>
        /// Writes the final OK and marks the command done, so Send clears cmd.
        /// </summary>
        public static void SetOK(SimCommand simCommand, ByteBuffer buffer)
        {
            buffer.PutText(GsmConst.OK);
            simCommand.done = true;
        }
    }
}
