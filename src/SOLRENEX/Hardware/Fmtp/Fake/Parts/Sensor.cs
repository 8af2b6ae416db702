/*
 * Produces random readings for a sensor device. Command 1001 takes a channel byte and answers with
 * a float drawn fresh on each read, with no memory between reads. Channels 0, 2, 3 and 4 are
 * served. Any other channel or command returns null, so the owning device tries its next part.
 */
using System;
using SOLRENEX.Utils;

namespace SOLRENEX.Hardware.Fmtp.Fake.Parts {

	class Sensor : IFakePart {

		const short ReadValue = 1001;
		const short RetFloatValue = 116;

		private Random rnd = new Random();

		public Sensor() {}

		public void LoadFrom(ValueConfig cfg) {
        }

		public Command Process(Command message) {
			switch (message.CommandID) {
				case ReadValue: {
					byte id = (byte)message.Data[0];
					switch (id) {
						// barometric pressure
						case 0: {
							// Next's upper bound is exclusive, so 900 to 1099 divided by 10 gives
							// 90.0 to 109.9. The other channels follow the same pattern; channel
							// 4, for example, spans 0.0 to 3999.9.
							float value = ((float)rnd.Next(900, 1100)) / 10.0f;
							return new Command(RetFloatValue, message.SeqID, value);
						};
						// rh
						case 2: {
							float value = ((float)rnd.Next(150, 350)) / 10.0f;
							return new Command(RetFloatValue, message.SeqID, value);
						};
						// par
						case 3: {
							float value = ((float)rnd.Next(0, 1000)) / 10.0f;
							return new Command(RetFloatValue, message.SeqID, value);
						};
						// lux
						case 4: {
							float value = ((float)rnd.Next(0, 40000)) / 10.0f;
							return new Command(RetFloatValue, message.SeqID, value);
						};
						default: {
							return null;
						}
					}
				}
				default: {
					return null;
				}
			}
		}

		public void SaveTo(ValueConfig cfg) {
		}

	
	}
}
