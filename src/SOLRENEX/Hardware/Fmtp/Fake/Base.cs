/*
 * A Core device plus a userland part and a chip temperature part set to 20.0.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	class Base : Core {
		
		public Base(string name) : base(name) {
			list.Add(new UserlandCore());
			list.Add(new ChipTemperature(20.0f));
		}
	}
}
