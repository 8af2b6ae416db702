/*
 * Simulates a pen's fixed-size memory as an append-only byte buffer with a write cursor. Writes go
 * to lastAddress and advance it. Erase rewinds the cursor and refills the buffer with its initial
 * counting pattern. Multi-byte values are stored in the reverse of BitConverter order, which on
 * little-endian machines puts the most significant byte first.
 */
using System;
using SOLRENEX.Hardware.Pen.FluorPen;

namespace SOLRENEX.Hardware.Pen
{
    public class PenMemory
    {
        private int lastAddress;
        private byte[] memory;

        //gets and sets
        public byte[] Memory
        {
            get { return memory; }
            private set { }
        }
        public int MemorySize 
        {
            get { return memory.Length; }
            private set { }
        }
        public int LastAddress 
        {
            get { return lastAddress; }
            private set { }
        }

        //construct
        public PenMemory(int memorySize)
        {
            memory = new Byte[memorySize];
            fillMemory();
        }

        //public methods
        private void fillMemory()
        {
            // The byte counter wraps, so the fill is 0, 1, ..., 255, 0, 1, ... across the whole
            // buffer.
            Byte c = 0;
            for (int i = 0; i < memory.Length; i++)
                memory[i] = c++;
        }

        /// <summary>
        /// The capacity check runs before any byte is copied, so a write that does not fit leaves
        /// memory unchanged. Example: size 10 with lastAddress 8 rejects a 3-byte write.
        /// </summary>
        public void Write(Byte[] data)
        {
            if(memory.Length - lastAddress < data.Length)
                throw new Exception("Full memory");
            for (int i = 0; i < data.Length; i++)
                memory[lastAddress++] = data[i];
        }

        public void Write(Byte data)
        {
            if (memory.Length - lastAddress < 1)
                throw new Exception("Full memory");
            memory[lastAddress++] = data;
        }

        public void Write(UInt16 data)
        {
            if (memory.Length - lastAddress < 2)
                throw new Exception("Full memory");
            byte[] b = BitConverter.GetBytes(data);
            // Reversing the bytes turns BitConverter's little-endian output into
            // most-significant-byte-first.
            Array.Reverse(b);
            Write(b);
        }

        public void Write(UInt32 data)
        {
            if (memory.Length - lastAddress < 4)
                throw new Exception("Full memory");
            byte[] b = BitConverter.GetBytes(data);
            Array.Reverse(b);
            Write(b);
        }

        public void Write(DateTime time)
        {
            var t = new FluorPenTime(time);
            // The timestamp is converted through FluorPenTime and its Value is written through
            // whichever Write overload matches that value's type.
            Write(t.Value);
        }

        public void Erase()
        {
            // Only the cursor and the fill pattern are reset. The buffer keeps its size.
            lastAddress = 0;
            fillMemory();
        }
    }
}
