/*
 * Hands out FMTP sequence numbers under a lock, wrapping from 65535 to 1 so that 0 is never
 * returned.
 */
namespace SOLRENEX.Hardware.Fmtp {
	public static class SeqID {

		static ushort seq = 0;
		static object locker = new object();

		public static ushort Generate() {
			lock(locker) {
				seq++;
				if (seq == 0) {
					seq = 1;
				}
				return seq;
			}
		}

	}
}
