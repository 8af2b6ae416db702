namespace SOLRENEX.Hardware.PLC
{
    /// <summary>
    /// A block of PLC words read at once, indexed by PLC address
    /// </summary>
    public class PlcMem
    {
        private int addr;
        private byte[] data;

        /// <summary>
        /// Reads len words once, at construction. Later PLC changes are not seen.
        /// </summary>
        public PlcMem(int addr, int len, IO io)
        {
            this.addr = addr;
            data = new byte[len * 2];
            io.ReadArray(addr, (int)DataType.WORD, ref data);
        }

        public ushort this[int address]
        {
            get
            {
                // The address must lie in [addr, addr + len). With addr 100, address 101 reads
                // bytes 2 and 3. Outside that range the array index throws.
                int i = (address - addr) * 2;
                return (ushort)((data[i] * 256) + data[i + 1]);
            }
        }
    }
}
