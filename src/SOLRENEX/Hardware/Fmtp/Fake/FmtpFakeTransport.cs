/*
 * Stands in for a serial link. Bytes sent by the processor are decoded after a short delay and
 * handed to a fake device chosen by name. The encoded reply is then raised through OnReceive.
 * Encoding and decoding both use that device name's definition set.
 */
using System;
using SOLRENEX.Utils;
using System.Threading;
using System.Threading.Tasks;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Fmtp.Fake {

	public class FmtpFakeTransport : Module, ITransport {

		private IFakePart part;		
		private CommandDefSet cmdDefSet;
		private FmtpDeserializer deserializer;
		private FmtpSerializer serializer;
		private ByteBuffer inputBuffer = new ByteBuffer(4096);
		private ByteBuffer outputBuffer = new ByteBuffer(4096);

		public event TransportReceiveHandler OnReceive;

		public object Tag { get; set; }

		public FmtpFakeTransport(string deviceName) {
			this.cmdDefSet = CommandDefSet.GetCommandDefSet(deviceName);
			deserializer = new FmtpDeserializer(cmdDefSet);
			serializer = new FmtpSerializer(cmdDefSet);
			// Names not listed here throw, so the fake detector's Find fails for them before any
			// channel exists.
			switch (deviceName) {
				case "common/core": { part = new Core(deviceName); break; }
				case "base": { part = new Base(deviceName); break; }
				case "MultiCultivator": { part = new Multi(); break; }
				case "MultiCultivator-OD": { part = new MultiOD(); break; }
				case "PeristalticPump": { part = new PerPump(); break; }
				case "TurbidoStat": { part = new TurbStat(); break; }
				case "GasMixer": { part = new GasMix(); break; }
				case "AutomaticScanner": { part = new AutomaticScanner(); break; }
				case "MultiSensor": { part = new MultiSensor(); break; }
				default: { throw new Exception("Unknown device"); }
			}
		}

		public void Send(byte[] data) {
			// Runs on a task after a 40 ms pause, so replies arrive asynchronously. The lock on
			// inputBuffer keeps concurrent sends from interleaving, and outputBuffer is only
			// touched while that lock is held.
			Task.Factory.StartNew(() => {
				Thread.Sleep(40);
				lock (inputBuffer) {
					inputBuffer.Put(data);
					inputBuffer.Flip();
					InvokeReceive(inputBuffer);
					inputBuffer.Compact();
				}
			});
		}

		void InvokeReceive(ByteBuffer buffer) {
			// At most one packet is decoded per call; bytes of an incomplete or further packet
			// stay in inputBuffer until the next Send.
			Command command = deserializer.Process(buffer);
			if (command != null) {
				Command answer = part.Process(command);
				byte[] data = serializer.Serialize(answer);
				outputBuffer.Put(data);
				outputBuffer.Flip();
				if (OnReceive != null) {
					// Subscribers such as FmtpProcessor.Process read the reply from outputBuffer
					// during this call, before it is compacted.
					OnReceive(this, outputBuffer);
				}
				outputBuffer.Compact();
			}
		}
	}
}
