/*
 * Common base for FMTP detectors. It holds the device id to match (ANY accepts the first
 * responding device) and an optional preferred port. Subclasses open and return the channel from
 * Find.
 */
using System.IO.Ports;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel.IO;

namespace SOLRENEX.Hardware.Fmtp {
	public abstract class FmtpDetector : IDetector<Command> {

		public const uint ANY = 0xFF_FF_FF_FF;

		protected uint id;
		protected string port;

		public FmtpDetector(uint id) {
			this.id = id;
		}

		public FmtpDetector(uint id, string port) {
			this.id = id;
			this.port = port;
		}

		public abstract IChannel<Command> Find();
	}
}
