/*
 * Wraps a message body whose first four bytes are its sequence number. The constructor parses that
 * number straight away, so a body shorter than four bytes throws, and replies are matched to
 * queries on SeqID.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;

namespace SOLRENEX.Hardware.SimplePacket
{
    public class Packet
    {
        public int SeqID { get; private set; }
        public byte[] Data { get; private set; }

        public Packet(byte[] data)
        {
            this.Data = data;
            SeqID = GetSeq();
        }

        private int GetSeq()
        {
            if (Data.Length < 4) throw new Exception("Packet length is less than 4 bytes");
            return BitConverter.ToInt32(Data, 0);
        }
    }
}
