/*
 * Hands out sequence numbers shared by the whole process under a lock, skipping zero so Generate
 * never returns 0.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
    public static class SeqID
    {
        private static int seq = 0;
        private static object locker = new object();

        public static int Generate()
        {
            lock (locker)
            {
                // seq Overflow to 0
                seq++;
                if (seq == 0)
                    seq = 1;
                return seq;
            }
        }
    }
}
