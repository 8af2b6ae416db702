/*
 * Turns a Command into a framed byte array. SerializePayload first checks the message against its
 * definition from the CommandDefSet, then writes the command ID and each data value. Serialize
 * wraps that payload with the packet header, sequence ID, payload length and a trailing checksum
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRENEX.ServiceModel.Common;

namespace SOLRENEX.Hardware.Fmtp
{
    public class FmtpSerializer
    {
        CommandDefSet cmdDefSet;

        public FmtpSerializer(CommandDefSet cmdDefSet)
        {
            this.cmdDefSet = cmdDefSet;
        }

        public byte[] Serialize(Command message)
        {
            // Built first because its length goes into the frame ahead of it; an unknown ID or
            // mismatched data throws here, before any frame bytes are written.
            byte[] payload = SerializePayload(message);

            Serializer serializer = new Serializer();

            serializer.Put(Const.PACKET_HDR);

            serializer.Put(message.SeqID);
            // The unchecked cast wraps large lengths: a 65536-byte payload would be announced as
            // 0.
            serializer.Put((ushort)payload.Length);
            serializer.AddRange(payload);

            // Taken after header, sequence ID, length and payload have all been added.
            byte cksum = serializer.ComputeCRC();

            serializer.Put(cksum);

            return serializer.ToArray();
        }

        private byte[] SerializePayload(Command message)
        {
            Serializer serializer = new Serializer();

            cmdDefSet.GetDefinition(message.CommandID).Verify(message);

            serializer.Put(message.CommandID);

            // Values are written in order with no type tags, so the receiver depends on the
            // definition's parameter order; a value of a type not matched below adds no bytes.
            foreach (var single in message.Data)
            {

                if (single is bool)
                {
                    serializer.Put((bool)single);
                    continue;
                }

                if (single is sbyte)
                {
                    serializer.Put((sbyte)single);
                    continue;
                }

                if (single is Int16)
                {
                    serializer.Put((short)single);
                    continue;
                }

                if (single is Int32)
                {
                    serializer.Put((int)single);
                    continue;
                }

                if (single is byte)
                {
                    serializer.Put((byte)single);
                    continue;
                }

                if (single is ushort)
                {
                    serializer.Put((ushort)single);
                    continue;
                }

                if (single is uint)
                {
                    serializer.Put((uint)single);
                    continue;
                }

                if (single is float)
                {
                    serializer.Put((float)single);
                    continue;
                }

                // A byte array stands for a PAGE256 parameter and must be exactly 256 bytes long.
                if (single is byte[])
                {
                    if (((byte[])single).Length != 256)
                        throw new Exception("PAGE256 not 256 bytes length");

                    serializer.AddRange((byte[])single);
                    continue;
                }

                if (single is string)
                {
                    serializer.PutCStr((string)single);
                    continue;
                }



            }


            return serializer.ToArray();
        }
    }
}
