/*
 * Fake peristaltic pump: the core part, then the pump part, then CommonSystem.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {

	class PerPump : Core {

		public PerPump() : this("PeristalticPump") {}

		protected PerPump(string name) : base(name) {
			list.Add(new PeristalticPump());
			list.Add(new CommonSystem());
		}
	}
}
