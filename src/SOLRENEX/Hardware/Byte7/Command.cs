namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// Addressing of a packet (4 bits of the third byte)
    /// </summary>
    public enum AddressType
    {
        /// <summary>
        /// Order matters: the value is the high nibble of byte 2 on the wire.
        /// </summary>
        ONE,
        GROUP,
        ALL,
        Plc
    }

    /// <summary>
    /// A packet sent to the bus; the reply to a query is a Command too, its payload is the Answer
    /// </summary>
    public class Command : Packet
    {
        // true for Query (the board answers), false for Send
        public bool Wait { get; private set; }

        /// <summary>
        /// Same as Payload, so 0..1023.
        /// </summary>
        public int Answer
        {
            get { return Payload; }
        }

        public Command(AddressType type, int address, int opcode, int data, bool wait)
            : base(type, address, opcode, data)
        {
            Wait = wait;
        }

        /// <summary>
        /// channel and instr are packed into the opcode as channel &lt;&lt; 2 | instr.
        /// </summary>
        public Command(AddressType type, int address, int channel, int instr, int data, bool wait)
            : base(type, address, channel, instr, data)
        {
            Wait = wait;
        }
    }
}
