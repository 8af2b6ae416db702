/*
 * Builds an in-process channel over the fake transport instead of searching ports. It then reads
 * the device name and switches the channel's processor to that name's command definitions, as the
 * serial detector does. The id passed to the base is ANY, and nothing here checks it.
 */
using System;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Fmtp.Fake {
	public class FmtpFakeDetector : FmtpDetector {

		static ILogger logger = Logger.GetLogger<FmtpFakeDetector>();

		const short CMD_READ_NAME = 0;

		public string DeviceName { get; private set; }

		public FmtpFakeDetector(string name) : base(ANY) {
			this.DeviceName = name;
		}

		public override IChannel<Command> Find() {
			var transport = new FmtpFakeTransport(this.DeviceName);
			var channel = new Channel<Command, FmtpProcessor>(transport, 256);
			channel.Start();
			// Waits with no time limit, unlike the serial detector's one-second wait.
			channel.WaitForState(ModuleState.READY);
			AdjustChannel(channel);
			return channel;
		}

		void AdjustChannel(Channel<Command, FmtpProcessor> channel) {
			logger.Debug("Adjust channel: {0}", channel.Name);
			try {
				string name = ReadName(channel);
				logger.Debug("WHO -> {0}", name);
				var cmdDefSet = CommandDefSet.GetCommandDefSet(name);
				channel.Processor.SetCommandDefSet(cmdDefSet);
			}
			catch (Exception ex) {
				// Failures are only logged, so Find still returns the channel, and the processor
				// keeps its starting definition set.
				logger.Error(ex.Message);
			}
		}

		string ReadName(Channel<Command, FmtpProcessor> channel) {
			return (string)channel.Query(new Command(CMD_READ_NAME)).Data[0];
		}

	}
}
