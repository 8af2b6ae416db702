/*
 * Increments a shared counter under a lock; after wrapping through negative values it jumps from 0
 * to 1, so 0 is never returned.
 */
namespace SOLRENEX.Hardware.SimplePacket
{
    public static class SeqID
    {
        static int seq = 0;
        static object locker = new object();

        public static int Generate()
        {
            lock (locker)
            {
                seq++;
                if (seq == 0)
                    seq = 1;
                return seq;
            }
        }
    }
}
