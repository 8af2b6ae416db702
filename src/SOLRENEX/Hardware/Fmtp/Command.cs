/*
 * FMTP command: a short command id, a 16-bit sequence id and a list of payload values. The
 * constructors without a seqID draw a fresh one from Fmtp.SeqID.Generate, and the third keeps the
 * seqID it is given.
 */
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
            // Data is an empty array here, not null, so callers can enumerate it without checks.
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
