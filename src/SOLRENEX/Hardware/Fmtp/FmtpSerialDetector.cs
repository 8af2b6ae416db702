/*
 * Finds an FMTP device on serial ports. Each candidate port is opened at 9600, 19200 and 115200
 * baud and asked for its id. The first channel whose id matches is kept, or the first responding
 * one when the id is ANY. The detector then reads the device name and loads that name's
 * definitions into the processor. For names that use another speed, it tells the device to switch,
 * and FmtpProcessor resets the local port before the name is read again.
 */
using System;
using System.IO.Ports;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel;
using System.Threading;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.ServiceModel.IO;
using System.Collections.Generic;

namespace SOLRENEX.Hardware.Fmtp {

	public class FmtpSerialDetector : FmtpDetector {

		static ILogger logger = Logger.GetLogger<FmtpSerialDetector>();
		/// <summary>
		/// Static, so only one detector instance probes ports at a time.
		/// </summary>
		static object locker = new object();

		const short CMD_READ_NAME = 0;
		const short CMD_READ_ID = 8;
		const short CMD_SET_BAUDRATE = 20;

		bool checkOtherPorts = true;
		
		public FmtpSerialDetector(uint id) : base(id) {
		}

		public FmtpSerialDetector(uint id, string port) : base(id, port) {}

		public FmtpSerialDetector(uint id, string port, bool checkOtherPorts) : this(id, port) {
			this.checkOtherPorts = checkOtherPorts;
		}		

		public override IChannel<Command> Find() {

			// prepare ports
			List<String> ports = new List<string>();
			// With checkOtherPorts false and no port given, the list stays empty and Find returns
			// null.
			if (checkOtherPorts) {
				ports.AddRange(SerialPort.GetPortNames());
			}
			if (!String.IsNullOrEmpty(port)) {
				// Moves the preferred port to the front, or adds it if the system list lacks it.
				ports.Remove(port);
				ports.Insert(0, port);
			}
			// find channel
			var channel = Find(id, ports.ToArray());
			// adjust channel if found
			if (channel != null) {
				AdjustChannel(channel);
			}
			return channel;
		}

		// Обнаруживает имя и устанавливает по нему свойства :
		//		- CommandDefSet
		//		- Speed
		void AdjustChannel(Channel<Command, FmtpProcessor> channel) {
			logger.Debug("Adjust channel: {0}", channel.Name);
			try {
				string name = ReadName(channel);
				logger.Debug("WHO -> {0}", name);
				var cmdDefSet = CommandDefSet.GetCommandDefSet(name);
				channel.Processor.SetCommandDefSet(cmdDefSet);
				if (channel.Transport is SerialTransport) {
					int speed = NameToSpeed(name);
					// Example: a MultiCultivator found at 115200 maps to 9600, so command 20 is
					// sent. The processor resets the port to 9600 when the device replies OK, and
					// the name is then read again at the new rate.
					if ((channel.Transport as SerialTransport).Speed != speed) {
						logger.Debug("Change speed to {0}", speed);
						SetSpeed(channel, speed);
						name = ReadName(channel); // read again after speed change
						logger.Debug("WHO -> {0}", name);
					}
				}
			}
			catch (Exception ex) {
				// Failures are only logged and the channel is still returned, possibly with the
				// starting definitions or the old speed.
				logger.Error(ex.Message);
			}
		}

		Channel<Command, FmtpProcessor> Find(uint id, string[] ports) {
			lock (locker) {
				// prepare bauds
				int[] bauds = {9600, 19200, 115200};
				foreach (string port in ports) {
					try {
						foreach (int baud in bauds) {
							logger.Debug("Test port: {0} speed: {1}", port, baud);
							// create transport
							ITransport transport = new SerialTransport(port, baud);
							// create channel
							Channel<Command, FmtpProcessor> channel = new Channel<Command, FmtpProcessor>(transport, 256);
							// A one-second query timeout keeps a silent port and baud pair from
							// stalling the scan.
							channel.Timeout = TimeSpan.FromSeconds(1);
							try {
								// open com-port connection
								channel.Start();
								// wait while connected with some delay
								channel.WaitForState(ModuleState.READY, TimeSpan.FromSeconds(1));
								// read identifier
								uint deviceID = ReadID(channel);
								// ANY accepts the first device that answers the id query.
								if (id == ANY) {
									return channel;
								}
								if (deviceID == id) {
									return channel;
								}
							}
							catch (Exception ex) {
								logger.Warn(ex.Message);
							}
							// The channel is stopped and awaited before the next attempt, so the
							// port is released before it is reopened at another speed.
							channel.Stop();
							channel.WaitForState(ModuleState.STOPPED);
						}
					}
					catch (Exception ex) {
						// An exception outside the inner try, such as one from creating the
						// transport, abandons the remaining speeds for that port.
						logger.Warn(ex.Message);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// TurbidoStat and MultiCultivator-OD run at 115200; every other name runs at 9600.
		/// </summary>
		int NameToSpeed(string name) {
			switch (name) {
				case "TurbidoStat":
				case "MultiCultivator-OD": {
					return 115200;
				}
				default: {
					return 9600;
				}
			}
		}

		uint ReadID(Channel<Command, FmtpProcessor> channel) {
			// Data[0] must unbox as a uint, so command 8's reply definition has to declare that
			// type.
			return (uint)channel.Query(new Command(CMD_READ_ID)).Data[0];
		}

		string ReadName(Channel<Command, FmtpProcessor> channel) {
			return (string)channel.Query(new Command(CMD_READ_NAME)).Data[0];
		}

		void SetSpeed(Channel<Command, FmtpProcessor> channel, int speed) {
			channel.Query(new Command(CMD_SET_BAUDRATE, (uint)speed, (ushort)20));
		}

	}
}
