/*
 * Frames packets over a byte transport. Send writes a 4-byte length in machine byte order and then
 * the body, under sendLocker so that concurrent senders do not interleave a header with another
 * sender's body. Process is attached to the transport's OnReceive in the constructor. It runs a
 * two-state parser, HEADER then DATA, whose state persists across calls, so a body split across
 * receive events is reassembled. Each complete body becomes a Packet passed to InvokeMessage, and
 * IsAnswer pairs a reply with its query by sequence number.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Linq;
using System.Text;


namespace SOLRENEX.Hardware.SimplePacket
{
    public class SimplePacketProcessor : Processor<Packet>
    {
        private static ILogger logger = Logger.GetLogger<SimplePacketProcessor>();

        byte[] data;
        int offset;
        int len;
        PacketState state;

        private object locker = new object();
        private object sendLocker = new object();


        public SimplePacketProcessor(ITransport transport)
            : base(transport)
        {
            transport.OnReceive += new TransportReceiveHandler(Process);
        }

        protected void Process(ITransport sender, ByteBuffer buffer)
        {
            lock (locker)
            {
                // The do-while runs at least once, so in the DATA state even fewer than 4 waiting
                // bytes are consumed. Example: a 10-byte body arriving as 6 bytes and then 4 is
                // completed on the second call.
                do
                {
                    switch (state)
                    {
                        case PacketState.HEADER:
                            if (buffer.Remaining >= 4)
                            {
                                len = buffer.ReadInt();
                                // Lengths above 16,000,000 throw before any allocation. A
                                // zero-length body reaches Packet, which throws because it is
                                // shorter than 4 bytes.
                                if (len > 16000000)
                                {
                                    throw new Exception(string.Format("Length of data is greater than 16 MB ({0} B)", len));
                                }
                                state = PacketState.DATA;
                                data = new byte[len];
                                offset = 0;
                            }
                            break;
                        case PacketState.DATA:
                            int count = Math.Min(len, buffer.Remaining);
                            buffer.ReadArray(data, offset, count);
                            len -= count;
                            offset += count;
                            if (len == 0)
                            {
                                Packet message = new Packet(data);
                                InvokeMessage(message);
                                state = PacketState.HEADER;
                            }
                            break;
                    }
                }
                while (buffer.Remaining >= 4);
            }
        }




        public override bool IsAnswer(Packet query, Packet answer)
        {
            return query.SeqID == answer.SeqID;
        }

        /// <summary>
        /// The header is len from BitConverter.GetBytes, for example 8 for a sequence number plus a
        /// status.
        /// </summary>
        public override void Send(Packet message)
        {
            lock (sendLocker)
            {
                int len = message.Data.Length;
                byte[] header = BitConverter.GetBytes(len);
                Transport.Send(header);
                if (len != 0)
                    Transport.Send(message.Data);
            }
        }

    }
}
