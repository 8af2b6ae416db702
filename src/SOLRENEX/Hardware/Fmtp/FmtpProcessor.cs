/*
 * Carries FMTP commands over a transport. Outgoing commands are serialized and sent, and received
 * bytes are decoded and passed on through InvokeMessage. Query pairs a request with the reply that
 * has the same SeqID. The processor starts with the "common/core" definitions and can be switched
 * to a device's set once its name is known.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Fmtp {
	public class FmtpProcessor : Processor<Command> {

		static ILogger logger = Logger.GetLogger(typeof(FmtpProcessor));

		const short CMD_SET_BAUDRATE = 20;
		const short CMD_OK = 100;

		CommandDefSet cmdDefSet = CommandDefSet.GetCommandDefSet("common/core");
		FmtpDeserializer deserializer;
		FmtpSerializer serializer;

		object locker = new object();
		object rcvlocker = new object(); // need to protect process of receiving and change processable CommandDefSet


		public FmtpProcessor(ITransport transport) : base(transport) {
			deserializer = new FmtpDeserializer(cmdDefSet);
			serializer = new FmtpSerializer(cmdDefSet);
			transport.OnReceive += Process;
		}

		public override bool IsAnswer(Command query, Command answer) {
			// Replies are matched by SeqID alone, so each outstanding query needs a distinct one.
			return query.SeqID == answer.SeqID;
		}

		public override void Send(Command message) {
			// Shares rcvlocker with SetCommandDefSet so that a send never uses a serializer while
			// it is being swapped.
			lock (rcvlocker) {
				byte[] data = serializer.Serialize(message);
				Transport.Send(data);
			}
		}

		public override Command Query(Command message, TimeSpan timeout) {
			// Only one query runs at a time per processor.
			lock (locker) {
				using (Matcher<Command> matcher = new Matcher<Command>(this, message)) {
					Send(message);
					if (!matcher.WaitOne(timeout)) {
						// If no reply arrives within the timeout, TimeoutException is raised and
						// HandleAnswer is skipped.
						throw new TimeoutException();
					}
					HandleAnswer(message, matcher.Answer);
					return matcher.Answer;
				}
			}
		}

		public void SetCommandDefSet(CommandDefSet cmdDefSet) {
			lock (rcvlocker) {
				this.cmdDefSet = cmdDefSet;
				// The new deserializer starts in header state, so the old one's progress on a
				// partly received packet is lost.
				deserializer = new FmtpDeserializer(cmdDefSet);
				serializer = new FmtpSerializer(cmdDefSet);
			}
		}

		protected void Process(ITransport sender, ByteBuffer buffer) {
			Command command;
			lock (rcvlocker) {
				// InvokeMessage runs outside the lock, so message handlers do not hold up sends or
				// set changes.
				command = deserializer.Process(buffer);
			}
			if (command != null) {
				InvokeMessage(command);
			}
		}


		/// <summary>
		/// After an acknowledged baud-rate command, the local serial port is reset to the requested
		/// rate; Data[0] must unbox as a uint.
		/// </summary>
		void HandleAnswer(Command query, Command answer) {
			// set new serial baudrate on master
			if (query.CommandID == CMD_SET_BAUDRATE && answer.CommandID == CMD_OK) {
				if (Transport is SerialTransport) {
					uint baudrate = (uint)query.Data[0];
					(Transport as SerialTransport).Reset((int)baudrate);
				}
			}
		}


	}
}
