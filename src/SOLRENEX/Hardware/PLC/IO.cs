namespace SOLRENEX.Hardware.PLC
{
    /// <summary>
    /// Access to PLC memory: words and bits at a word address of a memory type
    /// </summary>
    public interface IO
    {
        ushort ErrorMask { get; set; }
        ushort ErrorCode { get; }

        /// <summary>
        /// addr is a word address, and type selects the memory area (see DataType).
        /// </summary>
        void ReadWord(int addr, int type, out ushort result);
        void WriteWord(int addr, int type, ushort value);
        void ReadBit(int addr, int bit, int type, out bool result);
        void WriteBit(int addr, int bit, int type, bool value);
        // fills the whole array, two bytes per word, high byte first
        void ReadArray(int addr, int type, ref byte[] field);
        void Terminate();
    }

    /// <summary>
    /// IO that keeps read words until cleared
    /// </summary>
    public interface ICacheIO : IO
    {
        /// <summary>
        /// Drops cached words so later reads go back to the device.
        /// </summary>
        void Clear();
    }

    public enum DataType
    {
        /// <summary>
        /// Casts to 0 when passed as the int type argument.
        /// </summary>
        WORD
    }
}
