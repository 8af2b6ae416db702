/*
 * Carries bytes over TCP in one of two roles. With an address, a background thread connects, reads
 * until the stream ends or fails, then waits a second and reconnects until Stop. When built from
 * an accepted TcpClient, it reads that one socket and then ends. Received bytes reach OnReceive
 * through a 64 KiB buffer in the same way as on the serial transport. TcpServer accepts sockets on
 * its own thread and raises OnConnect with each new transport, which must be started before it
 * reads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel.IO.Tcp
{
	/// <summary>
	/// ITransport over a TCP socket: a client that connects (and reconnects) to address:port,
	/// or one socket that TcpServer accepted
	/// </summary>
	public class TcpTransport : Module, ITransport
	{
		private static ILogger logger = Logger.GetLogger<TcpTransport>();
		private readonly string address;
		private readonly int port;
		private TcpClient client;
		private readonly ByteBuffer buffer = new ByteBuffer(65536);

		public event TransportReceiveHandler OnReceive;

		public TcpTransport(string address, int port) : base(address + ":" + port)
		{
			this.address = address;
			this.port = port;
		}

		/// <summary>
		/// The address stays null, which Run takes as the sign not to reconnect.
		/// </summary>
		internal TcpTransport(TcpClient client) : base(client.Client.RemoteEndPoint.ToString())
		{
			this.client = client;
		}

		public override void Start()
		{
			lock (StateLock)
			{
				// Start is allowed only from CREATED or STOPPED; any other state throws a
				// ModuleException.
				if (State != ModuleState.CREATED && State != ModuleState.STOPPED) throw new ModuleException("{0} : Start from({1})", Name, State);
				SetState(ModuleState.CONNECTING);
			}
			new Thread(Run) { IsBackground = true, Name = Name }.Start();
		}

		public override void Stop()
		{
			lock (StateLock)
			{
				if (State == ModuleState.STOPPED) return;
				SetState(ModuleState.STOPPED);
			}
			// A local copy is taken because Run may replace client; closing it breaks a blocking
			// Read.
			var c = client;
			if (c != null) c.Close();
		}

		public void Send(byte[] data)
		{
			try
			{
				// Before the first connection, client is null, and the resulting exception is also
				// wrapped in TransportException.
				client.GetStream().Write(data, 0, data.Length);
			}
			catch (Exception e)
			{
				throw new TransportException(Name + ": " + e.Message, e);
			}
		}

		private void Run()
		{
			while (State != ModuleState.STOPPED)
			{
				try
				{
					// The TcpClient constructor connects synchronously, and a failure is caught
					// below and retried after one second.
					if (address != null) client = new TcpClient(address, port);
					// The state moves to READY only if it is still CONNECTING, so a Stop during
					// the connect is not overwritten.
					lock (StateLock) if (State == ModuleState.CONNECTING) SetState(ModuleState.READY);
					if (State == ModuleState.READY) Receive(client.GetStream());
				}
				catch (Exception e)
				{
					if (State != ModuleState.STOPPED) logger.Debug("{0}: {1}", Name, e.Message);
				}
				if (client != null) client.Close();
				lock (StateLock)
				{
					if (State == ModuleState.STOPPED) return;
					if (State == ModuleState.READY) SetState(ModuleState.DISCONNECTED);
					// An accepted socket is not reconnected, so the thread ends here in
					// DISCONNECTED.
					if (address == null) return;
					SetState(ModuleState.CONNECTING);
				}
				Thread.Sleep(1000);
			}
		}

		private void Receive(NetworkStream stream)
		{
			var data = new byte[4096];
			int count;
			// Clearing drops any bytes left from a previous connection.
			buffer.Clear();
			// A read returning 0 means the peer closed the stream, which ends Receive.
			while ((count = stream.Read(data, 0, Math.Min(data.Length, buffer.Remaining))) > 0)
			{
				buffer.Put(data, 0, count);
				buffer.Flip();
				if (OnReceive != null) OnReceive(this, buffer);
				buffer.Compact();
			}
		}
	}

	/// <summary>
	/// ITransportServer listening on a TCP port: one TcpTransport per accepted socket
	/// </summary>
	public class TcpServer : Module, ITransportServer
	{
		private static ILogger logger = Logger.GetLogger<TcpServer>();
		private readonly TcpListener listener;

		public event TransportConnectHandler OnConnect;

		public TcpServer(int port) : base("tcp:" + port)
		{
			listener = new TcpListener(IPAddress.Any, port);
		}

		public override void Start()
		{
			// The listener starts first, so a port that is already in use throws before
			// base.Start.
			listener.Start();
			base.Start();
			new Thread(Accept) { IsBackground = true, Name = Name }.Start();
		}

		public override void Stop()
		{
			base.Stop();
			listener.Stop();
		}

		private void Accept()
		{
			// Stop halts the listener, which makes AcceptTcpClient throw; the error is logged only
			// while the server is still READY.
			while (State == ModuleState.READY)
			{
				try
				{
					var transport = new TcpTransport(listener.AcceptTcpClient());
					logger.Info("{0}: connected {1}", Name, transport.Name);
					if (OnConnect != null) OnConnect(transport);
				}
				catch (Exception e)
				{
					if (State == ModuleState.READY) logger.Error("{0}: {1}", Name, e.Message);
				}
			}
		}
	}
}
