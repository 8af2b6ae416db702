/*
 * Adds a read cache keyed by word address in front of an IO. When a word or bit read misses,
 * `ahead` consecutive words are fetched in one ReadArray call and all of them are stored, so reads
 * of nearby addresses are then served from memory. Writes, array reads and Terminate go straight
 * to the IO and leave the cache as it is, so a cached word keeps its value until Clear empties the
 * cache. Hit and All count cache hits and total word and bit reads, so Hit/All gives the hit rate.
 */
using System.Collections.Generic;

namespace SOLRENEX.Hardware.PLC
{
    public class PlcCache : ICacheIO
    {
        private IO io;
        /// <summary>
        /// Number of words fetched on each miss; ReadAhead allocates ahead * 2 bytes for them.
        /// </summary>
        int ahead;

        public ushort ErrorMask
        {
            get
            {
                return io.ErrorMask;
            }

            set
            {
                io.ErrorMask = value;
            }
        }

        public ushort ErrorCode => io.ErrorCode;
        public int Hit { get; private set; }

        public int All { get; private set; }

        /// <summary>
        /// Word value per address; entries are only added or overwritten until Clear.
        /// </summary>
        System.Collections.Generic.Dictionary<int, ushort> cache = new System.Collections.Generic.Dictionary<int, ushort>();

        public PlcCache(IO io, int ahead)
        {
            this.io = io;
            this.ahead = ahead;
        }

        /// <summary>
        /// The type argument only matters for writes; a miss is always read as DataType.WORD. After
        /// ReadAhead, cache[addr] exists when ahead is at least 1; with ahead of 0 nothing is
        /// stored and the indexer throws KeyNotFoundException.
        /// </summary>
        public void ReadWord(int addr, int type, out ushort result)
        {
            All++;
            if (cache.ContainsKey(addr))
            {
                Hit++;
            }
            else
            {
                ReadAhead(addr);
            }
            result = cache[addr];
        }

        public void WriteWord(int addr, int type, ushort value)
        {
            io.WriteWord(addr, type, value);
        }

        public void WriteBit(int addr, int bit, int type, bool value)
        {
            io.WriteBit(addr, bit, type, value);
        }

        /// <summary>
        /// The bit is taken from the cached word, so it follows the same hit and miss rules as
        /// ReadWord.
        /// </summary>
        public void ReadBit(int addr, int bit, int type, out bool result)
        {
            All ++;
            if (cache.ContainsKey(addr))
            {
                Hit++;
            }
            else
            {
                ReadAhead(addr);
            }
            ushort val = cache[addr];
            // For example, bit 3 gives mask 0x0008, and a cached word of 0x000C yields true.
            ushort mask = (ushort)(1 << bit);
            result = ((val & mask) != 0);
        }

        public void ReadArray(int addr, int type, ref byte[] field)
        {
            io.ReadArray(addr, type, ref field);
        }

        public void Terminate()
        {
            io.Terminate();
        }

        public void Clear()
        {
            cache.Clear();
        }

        /// <summary>
        /// Starting at addr, the words are decoded big-endian, so bytes 0x12, 0x34 give 0x1234.
        /// With ahead 4 and addr 100, the call reads 8 bytes and stores addresses 100 to 103,
        /// overwriting any existing entries.
        /// </summary>
        private void ReadAhead(int addr)
        {
            byte[] data = new byte[ahead * 2];
            io.ReadArray(addr, (int)DataType.WORD, ref data);
            for (int j = 0; j < ahead; ++j)
            {
                ushort val = (ushort)((data[j * 2] * 256) + data[j * 2 + 1]);
                cache[addr + j] = val;
            }
        }
    }
}
