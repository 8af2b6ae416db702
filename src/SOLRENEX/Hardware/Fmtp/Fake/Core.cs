/*
 * The smallest fake device: one CommonCore part built with the given name.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	class Core : Device {

		public Core(string name) {
			list.Add(new CommonCore(name));
		}
	}
}
