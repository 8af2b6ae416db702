/*
 * Reads whatever the serial port holds on each DataReceived event into a 64 KiB buffer, then flips
 * the buffer and hands it to OnReceive. Bytes the handler leaves unread are compacted and offered
 * again with the next arrival. Receive errors occur on the port's event thread, so they are logged
 * rather than thrown, while send errors are wrapped in TransportException.
 */
using System;
using System.IO.Ports;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel.IO.Serial
{
	/// <summary>
	/// ITransport over a serial port
	/// </summary>
	public class SerialTransport : Module, ITransport
	{
		private static ILogger logger = Logger.GetLogger<SerialTransport>();
		private readonly SerialPort port;
		private readonly ByteBuffer buffer = new ByteBuffer(65536);

		public event TransportReceiveHandler OnReceive;

		public int Speed { get { return port.BaudRate; } }

		public SerialTransport(string portName, int baud) : base(portName)
		{
			port = new SerialPort(portName, baud);
			port.DataReceived += Port_DataReceived;
		}

		public override void Start()
		{
			// The port opens first, so a failure to open throws before base.Start runs.
			port.Open();
			base.Start();
		}

		public override void Stop()
		{
			base.Stop();
			port.Close();
		}

		public void Reset(int baud)
		{
			port.BaudRate = baud;
			// Only the driver's pending input is discarded; bytes already in this class's buffer
			// are kept.
			port.DiscardInBuffer();
		}

		public void Send(byte[] data)
		{
			try
			{
				port.Write(data, 0, data.Length);
			}
			catch (Exception e)
			{
				throw new TransportException(Name + ": " + e.Message, e);
			}
		}

		private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				lock (buffer)
				{
					// Reads no more than the buffer can hold, so with a full buffer nothing is
					// read and the bytes wait in the port.
					var data = new byte[Math.Min(port.BytesToRead, buffer.Remaining)];
					port.Read(data, 0, data.Length);
					buffer.Put(data);
					buffer.Flip();
					try
					{
						if (OnReceive != null) OnReceive(this, buffer);
					}
					finally
					{
						// Compact runs even if a handler throws, so the buffer always returns to
						// write mode.
						buffer.Compact();
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error("{0}: {1}", Name, ex.Message);
			}
		}
	}
}
