/*
 * Decodes a byte stream into Message objects one packet at a time and encodes outgoing messages
 * with MessageSerializer. A packet is a 4-byte length, a 20-byte header of five ints, then
 * parameters, each made of a type byte, a 4-byte length for strings and byte arrays only, and the
 * data. The parser state, the partly filled payload and the remaining-byte count live in fields,
 * so a packet split across several OnReceive calls resumes where it stopped. Each step method
 * returns without changing state when too few bytes are present. Once a packet is fully read,
 * Process raises it through InvokeMessage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.Common;
using SOLRENEX.Utils;

namespace SOLRENEX.ServiceModel.MsgBus
{
    //---------------------------------------------------
    //---------------------------------------------------
    public class MessageProcessor : Processor<Message>
    {
        /// <summary>
        /// Each state names the item the parser is waiting to read next.
        /// </summary>
        private enum ProcessState
        {
            ERROR,
            PACKET_LENGTH,
            HEADER,
            PARAM_TYPE,
            PARAM_LENGTH,
            PARAM_DATA,
            PARAM_ARRAY_DATA
        }

        /// <summary>
        /// Five 4-byte ints: sequence, service, channel, command and error, in that order.
        /// </summary>
        private const int HEADER_SIZE = 20;
        /// <summary>
        /// Value of the length prefix; it counts the header and the parameters but not the prefix
        /// itself.
        /// </summary>
        private int total;
        private ParamType paramType;
        /// <summary>
        /// For scalars this is the fixed size from ParamSize; for strings and byte arrays it is the
        /// length read from the packet, counted down as bytes are copied.
        /// </summary>
        private int paramLength;

        private int seqID;
        private int serviceID;
        private int channelID;
        private int command;
        private int error;

        /// <summary>
        /// Holds the string or byte-array parameter being filled; offset is where the next chunk
        /// goes, so a parameter can span several Process calls.
        /// </summary>
        private byte[] array;
        private int offset;

        private ProcessState state = ProcessState.PACKET_LENGTH;
        /// <summary>
        /// While waiting for a length prefix, rest is 4 rather than 0, so the completion check in
        /// Process does not fire on an idle parser.
        /// </summary>
        private int rest = 4;

        /// <summary>
        /// Collects the decoded parameters of the current packet; ToArray copies them into the
        /// message before the list is cleared.
        /// </summary>
        private List<object> payload = new List<object>();

        //---------------------------------------------------
        //---------------------------------------------------
        public MessageProcessor(ITransport transport) : base(transport)
        {
            transport.OnReceive += Process;
        }

        public override bool IsAnswer(Message query, Message answer)
        {
            // A reply is matched to its query by sequence number alone; service, channel and
            // command are not compared.
            return query.SeqID == answer.SeqID;
        }

        public override void Send(Message message)
        {
            var buffer = Serialize(message);
            Transport.Send(buffer);
        }

        protected void Process(ITransport sender, ByteBuffer buffer)
        {
            // The if statements are chained so that a step which completes moves straight on to
            // the next one within the same call.
            do
            {
                if (state == ProcessState.PACKET_LENGTH)
                {
                    ReadPacketLength(buffer);
                }

                if (state == ProcessState.HEADER)
                {
                    ReadHeader(buffer);
                }

                // Keeps reading parameters while more than one byte remains; a partly read array
                // leaves state at PARAM_ARRAY_DATA and ends this loop.
                do
                {
                    if (state == ProcessState.PARAM_TYPE)
                    {
                        ReadType(buffer);
                    }

                    if (state == ProcessState.PARAM_LENGTH)
                    {
                        ReadLength(buffer);
                    }

                    if (state == ProcessState.PARAM_DATA)
                    {
                        ReadData(buffer);
                    }

                    if (state == ProcessState.PARAM_ARRAY_DATA)
                    {
                        ReadArrayData(buffer);
                    }
                } while (state == ProcessState.PARAM_TYPE && buffer.Remaining > 1);

                // rest reaches 0 only when every byte named by the length prefix is consumed. For
                // example, a prefix of 20 means a header with no parameters, so rest is 0 right
                // after ReadHeader and the message is raised.
                if (rest == 0)
                {
                    var msg = new Message(this, seqID, serviceID, channelID, command, error, payload.ToArray());
                    InvokeMessage(msg);
                    payload.Clear();
                    state = ProcessState.PACKET_LENGTH;
                    rest = 4;
                }
            } while (state == ProcessState.PACKET_LENGTH && buffer.Remaining > 4);
        }

        protected byte[] Serialize(Message message)
        {
            return MessageSerializer.Serialize(message);
        }

        private void ReadPacketLength(ByteBuffer buffer)
        {
            if (buffer.Remaining < 4)
            {
                return;
            }

            // A prefix below HEADER_SIZE is consumed here, but state stays PACKET_LENGTH, so the
            // next 4 bytes are read as a new prefix.
            total = buffer.ReadInt();
            if (total >= HEADER_SIZE)
            {
                rest = total;
                state = ProcessState.HEADER;
            }
        }

        private void ReadHeader(ByteBuffer buffer)
        {
            if (buffer.Remaining < HEADER_SIZE)
            {
                return;
            }

            // Clears any parameters left over from a packet that was not finished.
            payload.Clear();
            seqID = buffer.ReadInt();
            rest -= 4;
            serviceID = buffer.ReadInt();
            rest -= 4;
            channelID = buffer.ReadInt();
            rest -= 4;
            command = buffer.ReadInt();
            rest -= 4;
            error = buffer.ReadInt();
            rest -= 4;

            // With rest at 0, state stays HEADER and Process raises the header-only message.
            if (rest > 0)
            {
                state = ProcessState.PARAM_TYPE;
            }
        }

        private void ReadType(ByteBuffer buffer)
        {
            if (buffer.Remaining < 1)
            {
                return;
            }

            var type = buffer.ReadByte();
            rest--;

            // Any byte value is cast here; a type that ReadData does not know makes it throw
            // "Unknown type".
            paramType = (ParamType)type;
            paramLength = GetSize(paramType);
            // Only these two types carry a length field; every other type goes straight to
            // PARAM_DATA with its fixed size.
            if (paramType == ParamType.BYTEARRAY || paramType == ParamType.STRING)
            {
                state = ProcessState.PARAM_LENGTH;
                return;
            }

            state = ProcessState.PARAM_DATA;
        }

        private void ReadLength(ByteBuffer buffer)
        {
            if (buffer.Remaining < 4)
            {
                return;
            }

            paramLength = buffer.ReadInt();
            rest -= 4;

            // The length must fit in what is left of the packet. For example, with rest at 10
            // after the length field, a length of 12 throws. State is reset before throwing, so
            // the following bytes are treated as a new length prefix.
            if (paramLength < 0 || paramLength > rest)
            {
                state = ProcessState.PACKET_LENGTH;
                rest = 4;
                throw new Exception("Invalid parameter length");
            }

            array = new byte[paramLength];
            offset = 0;

            state = ProcessState.PARAM_ARRAY_DATA;
        }

        private void ReadData(ByteBuffer buffer)
        {
            // Waits until the whole scalar is present, since ByteBuffer reads cannot be split.
            if (buffer.Remaining < paramLength)
            {
                return;
            }

            object value = null;
            switch (paramType)
            {
                case ParamType.INT32:
                    value = buffer.ReadInt();
                    break;
                case ParamType.DOUBLE:
                    value = buffer.ReadDouble();
                    break;
                case ParamType.LONG:
                    value = buffer.ReadLong();
                    break;
                case ParamType.BOOL:
                    value = buffer.ReadBool();
                    break;
                case ParamType.BYTE:
                    value = buffer.ReadByte();
                    break;
                case ParamType.INT16:
                    value = buffer.ReadShort();
                    break;
                case ParamType.FLOAT:
                    value = buffer.ReadFloat();
                    break;
                default:
                    throw new Exception("Unknown type");
            }

            payload.Add(value);
            rest -= paramLength;

            if (rest > 0)
            {
                state = ProcessState.PARAM_TYPE;
                return;
            }

            // PACKET_LENGTH with rest at 0 tells Process the packet is complete.
            state = ProcessState.PACKET_LENGTH;
        }

        private void ReadArrayData(ByteBuffer buffer)
        {
            // Copies whatever is available. For example, a 10-byte string with 6 bytes in the
            // buffer copies 6 and leaves paramLength at 4 for the next call.
            if (paramLength > 0 && buffer.Remaining > 0)
            {
                var len = Math.Min(buffer.Remaining, paramLength);
                buffer.ReadArray(array, offset, len);
                offset += len;
                paramLength -= len;
                rest -= len;
            }

            // A declared length of 0 lands here at once, adding an empty array or an empty string
            // without reading from the buffer.
            if (paramLength == 0)
            {
                if (paramType == ParamType.BYTEARRAY)
                {
                    payload.Add(array);
                }

                if (paramType == ParamType.STRING)
                {
                    // The decoding follows the static MessageSerializer.EnabledUnicode flag, so
                    // both ends must set it the same way: UTF-16 little-endian when true, ASCII
                    // when false.
                    if (MessageSerializer.EnabledUnicode)
                    {
                        var data = Encoding.Unicode.GetString(array);
                        payload.Add(data);
                    }
                    else
                    {
                        var data = Encoding.ASCII.GetString(array);
                        payload.Add(data);
                    }
                }

                if (rest > 0)
                {
                    state = ProcessState.PARAM_TYPE;
                    return;
                }

                state = ProcessState.PACKET_LENGTH;
            }
        }

        private int GetSize(ParamType type)
        {
            return ParamSize.Get(type);
        }
    }
}
