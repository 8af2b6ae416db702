/*
 * Peristaltic pump fake that also answers TurbidoStat commands, asked after the pump's parts.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	class TurbStat : PerPump {

		public TurbStat() : this("TurbidoStat") {}

		protected TurbStat(string name) : base(name) {
			list.Add(new TurbidoStat());
		}
	}
}
