using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SOLRENEX.Hardware.SimplePacket.Fluorcam.Fake
{
    public class SimplePacketFakeTransport : Module, ITransport
    {
        Dictionary<byte, byte[]> property = new Dictionary<byte, byte[]>();
        /// <summary>
        /// Starting capacity of both buffers; ProcessFrameCommand replaces outputBuffer with a
        /// larger one when a frame reply needs it.
        /// </summary>
        private const int BUFFER_SIZE = 4096;
        ByteBuffer inputBuffer = new ByteBuffer(BUFFER_SIZE);
        ByteBuffer outputBuffer = new ByteBuffer(BUFFER_SIZE);
        private readonly string fakeDirectory;
        private readonly string name;

        public SimplePacketFakeTransport(string fakeDirectory, string name)
        {
            this.fakeDirectory = fakeDirectory;
            this.name = name;
        }

        PacketState state;
        int len;
        int offset;
        byte[] body;



        /// <summary>
        /// The lock on inputBuffer serializes concurrent Send calls; request processing and the
        /// OnReceive callbacks run inside it. The order used is Put, Flip, read, Compact.
        /// </summary>
        public void Send(byte[] data)
        {
            lock (inputBuffer)
            {
                inputBuffer.Put(data);
                inputBuffer.Flip();

                while (true)
                {
                    switch (state)
                    {
                        case PacketState.HEADER:
                            if (inputBuffer.Remaining >= 4)
                            {
                                len = inputBuffer.ReadInt();
                                body = new byte[len];
                                offset = 0;
                                state = PacketState.DATA;
                            }
                            break;
                        case PacketState.DATA:
                            int count = Math.Min(len, inputBuffer.Remaining);
                            inputBuffer.ReadArray(body, offset, count);
                            len -= count;
                            offset += count;
                            if (len == 0)
                            {
                                // body holds the request without its length prefix; the Command
                                // constructor rewinds it so ProcessRequest can read from the
                                // sequence number.
                                Command cmd = new Command(body);
                                state = PacketState.HEADER;
                                ProcessRequest(cmd);
                            }
                            break;
                    }

                    // The loop ends once fewer than 4 bytes remain. Right after a header is read,
                    // body bytes fewer than 4 are therefore left for the next Send, which resumes
                    // in the DATA state.
                    if (inputBuffer.Remaining < 4)
                        break;
                }
                inputBuffer.Compact();
            }

        }

        Answer ans;
        /// <summary>
        /// Reads the 4-byte sequence number and echoes its bytes as the first four bytes of the
        /// reply, then dispatches on the two-letter name. An unknown name throws. A reply holding
        /// only the four echoed bytes is not sent.
        /// </summary>
        private void ProcessRequest(Command cmd)
        {
            byte[] seq = BitConverter.GetBytes(cmd.ReadInt32());
            ans = new Answer(seq);
            string cmdName = cmd.ReadText(2);
            switch (cmdName)
            {
                case "RM":
                case "RF":
                    GenerateOkAnswer();
                    ProcessFrameCommand();
                    break;
                case "DI":
                    GenerateOkAnswer();
                    // Put writes a length-prefixed string, which is what DI reads after the
                    // status.
                    ans.Put("This is very nice device");
                    break;
                case "EC":
                    GenerateOkAnswer();
                    ProcessECCommand(cmd);
                    break;
                case "GP":
                    {
                        // The id byte is read to advance past it; the reply is a length-prefixed
                        // block of 10 zero bytes whatever the id.
                        byte id = cmd.ReadByte();
                        GenerateOkAnswer();
                        ans.Put(new byte[10]);
                    }
                    break;
                case "PG":
                case "SR":
                case "SG":
                case "ST":
                case "SE":
                case "LE":
                case "LX":
                    GenerateOkAnswer();
                    break;
                default:
                    throw new Exception(string.Format("Command {0} is unsupported", cmdName));
            }
            Packet p = ans.ToPacket();
            int len = p.Data.Length;
            if (len <= 4)
                return;
            // The 4-byte length goes ahead of the body, the header that
            // SimplePacketProcessor.Process expects.
            outputBuffer.Put(len);
            outputBuffer.Put(p.Data.ToArray());
            Invoke();
        }

        /// <summary>
        /// Appends the raw bytes of picture.dumm after the status with no length prefix, and throws
        /// if the file is missing. When the reply exceeds BUFFER_SIZE, outputBuffer is replaced by
        /// one of len + 4 bytes, enough for the length header plus the body.
        /// </summary>
        private void ProcessFrameCommand()
        {

            string path = System.IO.Path.Combine(fakeDirectory, "picture.dumm");
            if (!System.IO.File.Exists(path))
                throw new Exception(string.Format("File {0} does not exists", path));
            byte[] data = System.IO.File.ReadAllBytes(path);
            ans.PutFrame(data);
            int len = (int)ans.GetStream().Length;
            if (len > BUFFER_SIZE)
                outputBuffer = new ByteBuffer((len) + 4);
        }

        /// <summary>
        /// First reads the 4-byte length that Command.Put(byte[]) wrote, then the sub-command
        /// letter. For 'S' only the count byte is read. For 'V' and 'W' the size byte is read and
        /// the reply gets that many zero bytes with a length prefix, so ReadI2C finds its requested
        /// length echoed back.
        /// </summary>
        private void ProcessECCommand(Command cmd)
        {
            int len = cmd.ReadInt32();
            byte b = cmd.ReadByte();
            switch (b)
            {
                case (byte)'S':
                    {
                        byte count = cmd.ReadByte();
                        break;
                    }
                case (byte)'@':
                    break;
                case (byte)'V':
                case (byte)'W':
                    {
                        int size = cmd.ReadByte();
                        ans.Put(new byte[size]);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Status 0 goes straight after the sequence bytes, where CheckOK reads it.
        /// </summary>
        private void GenerateOkAnswer()
        {
            ans.Put(0);
        }


        /// <summary>
        /// The implicit base constructor has already created a stream holding a freshly generated
        /// sequence number. This constructor replaces that stream so the reply starts with the
        /// echoed bytes instead. The stream is not rewound, so later Put calls append.
        /// </summary>
        private class Answer : Command
        {
            public Answer(byte[] data)
            {
                stream = new MemoryStream();
                writer = new BinaryWriter(stream);
                writer.Write(data, 0, data.Length);
            }
            public void PutFrame(byte[] data)
            {
                writer.Write(data);
            }
        }

        #region Events
        public event TransportReceiveHandler OnReceive;
        /// <summary>
        /// Flips outputBuffer for reading, lets subscribers read it, then compacts it. If nobody is
        /// subscribed, nothing is read.
        /// </summary>
        private void Invoke()
        {
            outputBuffer.Flip();
            if (OnReceive != null)
            {
                OnReceive(this, outputBuffer);
            }
            outputBuffer.Compact();
        }
        #endregion Events



    }
}
