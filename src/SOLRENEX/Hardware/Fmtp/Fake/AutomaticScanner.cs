/*
 * Fake scanner device that answers core, system and three-axis motion commands, asking those parts
 * in that order.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {

	class AutomaticScanner : Device {
		
		public AutomaticScanner() : this("AutomaticScanner") {}

		protected AutomaticScanner(string name) : base() {
			list.Add(new CommonCore(name));
			list.Add(new CommonSystem());
			list.Add(new AxisPart());
		}
	}
}
