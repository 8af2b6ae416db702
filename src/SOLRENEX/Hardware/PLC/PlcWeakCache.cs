/*
 * Read-ahead word cache over an IO. Before passing a write through, it removes the entry for the
 * written address, so the next read of that word goes back to the device. A miss fetches `ahead`
 * consecutive words at once, decoded big-endian. Clear does not empty the cache. Each call evicts
 * one slice of up to `ahead` keys, starting at `position`, and the next call moves on to the
 * following slice. Over repeated calls the eviction cycles through the cache instead of dropping
 * everything at once.
 */
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Hardware.PLC
{
    public class PlcWeakCache : ICacheIO
    {
        private IO io;
        int ahead;
        /// <summary>
        /// Index in the dictionary's key enumeration where the next Clear starts removing; it
        /// returns to 0 once it passes the key count.
        /// </summary>
        int position;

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

        System.Collections.Generic.Dictionary<int, ushort> cache = new System.Collections.Generic.Dictionary<int, ushort>();

        public PlcWeakCache(IO io, int ahead)
        {
            this.io = io;
            this.ahead = ahead;
        }

        public void ReadWord(int addr, int type, out ushort result)
        {
            if (!cache.ContainsKey(addr))
            {
                ReadAhead(addr);
            }
            result = cache[addr];
        }

        public void WriteWord(int addr, int type, ushort value)
        {
            // Only addr itself is dropped, so the next read of addr misses and refetches it.
            // Neighbouring cached words are kept. WriteBit applies the same rule.
            cache.Remove(addr);
            io.WriteWord(addr, type, value);
        }

        public void WriteBit(int addr, int bit, int type, bool value)
        {
            cache.Remove(addr);
            io.WriteBit(addr, bit, type, value);
        }

        public void ReadBit(int addr, int bit, int type, out bool result)
        {
            if (!cache.ContainsKey(addr))
            {
                ReadAhead(addr);
            }
            ushort val = cache[addr];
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

        /// <summary>
        /// The key count is taken before removal. Example with ahead 4 and 10 keys: the first call
        /// removes four keys and sets position to 4. A later call on the 6 keys left removes those
        /// from index 4 on (two of them) and sets position to 8. Since 8 exceeds 6, position resets
        /// to 0.
        /// </summary>
        public void Clear()
        {
            int count = cache.Keys.Count;
            // ToArray copies the selected keys before any removal; removing while the Keys
            // collection is still being enumerated would throw InvalidOperationException.
            foreach (int addr in cache.Keys.Skip(position).Take(ahead).ToArray())
            {
                cache.Remove(addr);
            }
            position += ahead;
            if (position > count)
                position = 0;


        }

        /// <summary>
        /// Same decoding as the miss path in PlcCache: with addr 100 and ahead 4, bytes 0,1 become
        /// word 100, bytes 2,3 become word 101, and so on.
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
