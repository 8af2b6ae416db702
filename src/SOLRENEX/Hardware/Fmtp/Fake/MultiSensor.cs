/*
 * Fake sensor device: core and system parts, followed by random sensor readings.
 */
using SOLRENEX.Hardware.Fmtp.Fake.Parts;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	class MultiSensor : Device {

		public MultiSensor() : this("MultiSensor") {}

		protected MultiSensor(string name) : base() {
			list.Add(new CommonCore(name));
			list.Add(new CommonSystem());
			list.Add(new Sensor());
		}
	}
}
