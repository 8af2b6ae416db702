/*
 * Fake MultiCultivator: the Base parts followed by CommonSystem and the cultivator's device,
 * lights, thermo and time parts, asked in that order.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	class Multi : Base {

		public Multi() : this("MultiCultivator") {}

		protected Multi(string name) : base(name) {
			list.Add(new CommonSystem());
			list.Add(new Parts.MultiCultivator.Device());
			list.Add(new Parts.MultiCultivator.Lights());
			list.Add(new Parts.MultiCultivator.Thermo());
			list.Add(new Parts.MultiCultivator.Time());
		}
	}
}
