/*
 * Fake gas mixer: the Base parts, then CommonSystem and the GasMixer part.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	class GasMix : Base {

		public GasMix() : this("GasMixer") {}

		protected GasMix(string name) : base(name) {
			list.Add(new CommonSystem());
			list.Add(new GasMixer());
		}
	}
}
