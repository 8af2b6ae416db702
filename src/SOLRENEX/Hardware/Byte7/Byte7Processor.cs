/*
 * Bridges Command objects and the raw transport. Send writes a command's bytes. Process, hooked to
 * the transport's OnReceive, scans received data for 7-byte packets that begin with one of two
 * accepted header byte pairs and parse without a CrcException, and raises each one as a Command
 * with Wait false.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// Writes Commands as 7-byte packets and turns the received packets into Commands
    /// </summary>
    public class Byte7Processor : Processor<Command>
    {
        private static ILogger logger = Logger.GetLogger<Byte7Processor>();
        private const int LENGTH = 7;

        public Byte7Processor(ITransport transport)
            : base(transport)
        {
            transport.OnReceive += Process;
        }

        public override void Send(Command message)
        {
            Transport.Send(message.ToArray());
        }

        // the board answers with the same address and opcode
        public override bool IsAnswer(Command query, Command answer)
        {
            return query.Address == answer.Address && query.Opcode == answer.Opcode;
        }

        private void Process(ITransport sender, ByteBuffer buffer)
        {
            // Fewer than 7 bytes left are not consumed here.
            while (buffer.Remaining >= LENGTH)
            {
                byte first = buffer.Data[buffer.Pos];
                byte second = buffer.Data[buffer.Pos + 1];
                // The header is peeked without consuming it; on a mismatch one byte is dropped and
                // the scan goes on, so the reader resynchronises after stray bytes.
                if (!(first == 0x53 && second == 0x54) && !(first == 0x55 && second == 0x56))
                {
                    buffer.ReadByte();
                    continue;
                }
                byte[] data = new byte[LENGTH];
                // The bytes are copied rather than read, so a CRC failure can skip just one byte
                // and retry from the next position.
                Array.Copy(buffer.Data, buffer.Pos, data, 0, LENGTH);
                Packet packet;
                try
                {
                    packet = Packet.Parse(data);
                }
                catch (CrcException ex)
                {
                    logger.Warn(ex.Message);
                    buffer.ReadByte();
                    continue;
                }
                buffer.ReadArray(LENGTH);
                InvokeMessage(new Command(packet.Type, packet.Address, packet.Opcode, packet.Payload, false));
            }
        }
    }
}
