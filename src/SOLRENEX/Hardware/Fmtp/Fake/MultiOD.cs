/*
 * MultiCultivator variant that also answers OD commands, asked after all of the cultivator's
 * parts.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;
using SOLRENEX.Hardware.Fmtp.Fake.Parts.MultiCultivator;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	class MultiOD : Multi {

		public MultiOD() : this("MultiCultivator-OD") {}
		protected MultiOD(string name) : base(name) {
			list.Add(new OD());
		}
	}
}
