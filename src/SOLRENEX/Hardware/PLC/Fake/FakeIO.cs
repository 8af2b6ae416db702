/*
 * Simulates PLC memory as a dictionary of 16-bit words keyed by address, where any address never
 * written reads as 0. Every IO method maps onto the word or bit indexer and ignores the type
 * argument, so all memory types share one address space. Subclasses can override Terminate and
 * CreateControls.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SOLRENEX.Hardware.PLC.Fake
{
    /// <summary>
    /// PLC memory held in the process: the base of the fake PLCs
    /// </summary>
    public class FakeIO : IO
    {
        /// <summary>
        /// The dictionary also serves as the lock object, guarding every read and write.
        /// </summary>
        private Dictionary<int, ushort> memory = new Dictionary<int, ushort>();

        public ushort ErrorMask { get; set; }
        public ushort ErrorCode { get; private set; }

        public ushort this[int addr]
        {
            get
            {
                lock (memory)
                {
                    ushort value;
                    // For a missing address, TryGetValue leaves value at 0, so unset words read as
                    // zero and are not added to the dictionary.
                    memory.TryGetValue(addr, out value);
                    return value;
                }
            }
            set
            {
                lock (memory)
                    memory[addr] = value;
            }
        }

        public bool this[int addr, int bit]
        {
            get
            {
                return (this[addr] & (1 << bit)) != 0;
            }
            set
            {
                // The lock covers the whole read-modify-write; Monitor is reentrant, so the nested
                // indexer locks do not deadlock.
                lock (memory)
                {
                    // For example, setting bit 3 in word 0x0001 gives 0x0009, and clearing it
                    // again gives 0x0001.
                    if (value)
                        this[addr] = (ushort)(this[addr] | (1 << bit));
                    else
                        this[addr] = (ushort)(this[addr] & ~(1 << bit));
                }
            }
        }

        public void ReadWord(int addr, int type, out ushort result)
        {
            result = this[addr];
        }

        public void WriteWord(int addr, int type, ushort value)
        {
            this[addr] = value;
        }

        public void ReadBit(int addr, int bit, int type, out bool result)
        {
            result = this[addr, bit];
        }

        public void WriteBit(int addr, int bit, int type, bool value)
        {
            this[addr, bit] = value;
        }

        /// <summary>
        /// Reads field.Length / 2 consecutive words starting at addr; with an odd length, the last
        /// byte is left untouched.
        /// </summary>
        public void ReadArray(int addr, int type, ref byte[] field)
        {
            for (int i = 0; i < field.Length / 2; i++)
            {
                ushort value = this[addr + i];
                // The high byte comes first, so word 0x1234 becomes field[0] = 0x12 and field[1] =
                // 0x34.
                field[i * 2] = (byte)(value >> 8);
                field[i * 2 + 1] = (byte)(value & 0xFF);
            }
        }

        public virtual void Terminate()
        {
        }

        // Panel of the fake shown as a page of the server
        public virtual UserControl CreateControls()
        {
            return null;
        }
    }
}
