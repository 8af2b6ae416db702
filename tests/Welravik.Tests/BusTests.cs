/*
 * Bus gathers helpers that every test class here uses: a free loopback port, a new data folder and
 * a polling wait. BusTests runs a real MessageServer with one Thermo service and talks to it
 * through a MessageChannel. It checks property sync in both directions, a proxied call, an unknown
 * service name, reconnection and stopping. The second test stands in for the server with a bare
 * TcpListener, feeding the client a broken packet and then a good one.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Tcp;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using Xunit;
using Client = SOLRENEX.ServiceModel.MsgBus.Client;

namespace Welravik.Tests
{
	public static class Bus
	{
		public static int FreePort()
		{
			// Port 0 lets the system pick a free loopback port, which is read back before the
			// listener is stopped.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>A new folder for a test's files, under the data folder test.sh gives</summary>
		public static string NewDir()
		{
			var root = Environment.GetEnvironmentVariable("WELRAVIK_DATA") ?? Path.GetTempPath();
			// Uses WELRAVIK_DATA, or the temp folder when that is unset, then tests/<32 hex
			// digits>. FullName gives the absolute path.
			return Directory.CreateDirectory(Path.Combine(root, "tests", Guid.NewGuid().ToString("N"))).FullName;
		}

		/// <summary>
		/// Checks the condition before each 20 ms sleep, so a condition already true returns at
		/// once. Past the deadline it throws TimeoutException; the default 10 seconds allows about
		/// 500 polls.
		/// </summary>
		public static void WaitUntil(Func<bool> condition, int seconds = 10)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end) throw new TimeoutException("condition not met");
				Thread.Sleep(20);
			}
		}
	}

	public class BusTests
	{
		public interface IThermo
		{
			/// <summary>
			/// 50 is the command number Thermo.Execute answers.
			/// </summary>
			[FuncID(ID = 50)]
			string Unit(out int temp);
		}

		class Thermo : Service
		{
			public readonly IntProp Temp = new IntProp("temp", 21);
			public readonly Prop<double> Level = new Prop<double>("level", 0);

			public Thermo(IPoolService pool) : base(pool, "thermo")
			{
				Insert(Temp, true);
				Insert(Level, true);
			}

			public override void Execute(Message message)
			{
				// The reply carries "C" and the current temperature; the proxy call below gets
				// them as its return value and its out parameter. Every other command goes to the
				// base service.
				if (message.Command == 50) Send(MessageBuilder.Create(message, ErrorCode.OK, "C", Temp.Value));
				else base.Execute(message);
			}
		}

		class ThermoClient : Client.Service
		{
			public readonly Client.IntProp Temp;
			public readonly Client.DoubleProp Level;

			public ThermoClient(IChannel<Message> channel) : base(channel, "thermo", "thermo")
			{
				Temp = new Client.IntProp(this, "temp");
				Level = new Client.DoubleProp(this, "level");
			}
		}

		[Fact]
		public void ClientOpensServiceReadsSetsAndReceivesPushesOverTcp()
		{
			var port = Bus.FreePort();
			var server = new MessageServer(new TcpServer(port));
			var pool = new PoolService(server);
			var thermo = new Thermo(pool);
			server.Start();
			pool.Start();
			var channel = new MessageChannel("127.0.0.1", port, 5);
			try
			{
				var client = new ThermoClient(channel);
				channel.Start();
				// Waits both for the open and for the server's initial 21 to reach the client.
				Bus.WaitUntil(() => client.Openned && client.Temp.Value == 21);
				Assert.Equal(thermo.ID, client.ServiceID);

				client.Temp.Set(30);
				// A value set on the client must reach the server and come back to the client.
				Bus.WaitUntil(() => thermo.Temp.Value == 30 && client.Temp.Value == 30);

				thermo.Temp.Set(25);
				// A value set on the server is pushed to the client.
				Bus.WaitUntil(() => client.Temp.Value == 25);

				// the client's value is converted before it is sent: 40 reaches a double property as 40.0
				client.Level.Set(40);
				Bus.WaitUntil(() => thermo.Level.Value == 40.0);

				// a proxied call returns a string and fills its out parameter
				int temp;
				Assert.Equal("C", channel.GetProxy<IThermo>(client.ServiceID, client.ChannelID).Unit(out temp));
				Assert.Equal(25, temp);

				// OPEN for a name the pool doesn't hold is answered with INVALID_SERVICE_NAME.
				var answer = channel.Query(MessageBuilder.CreateQuery(0, 1, ServiceCommand.OPEN, "nothing", "nothing"));
				Assert.Equal(ErrorCode.INVALID_SERVICE_NAME, answer.Error);

				// the server drops the connection: the client reconnects and opens again
				server.Stop();
				Bus.WaitUntil(() => !client.Openned);
				server = new MessageServer(new TcpServer(port));
				pool = new PoolService(server);
				thermo = new Thermo(pool);
				server.Start();
				pool.Start();
				// The new Thermo may have another ID, so the wait is for the client to open it,
				// with 20 seconds allowed.
				Bus.WaitUntil(() => client.Openned && client.ServiceID == thermo.ID, 20);

				// a client stopped while it waits to reconnect connects no more
				server.Stop();
				Bus.WaitUntil(() => !client.Openned);
				channel.Stop();
				// The port is free now that the server has stopped. No pending connection within
				// 2.5 s means the stopped channel made no reconnect attempt.
				var listener = new TcpListener(IPAddress.Loopback, port);
				listener.Start();
				Thread.Sleep(2500);
				Assert.False(listener.Pending());
				listener.Stop();
			}
			finally
			{
				// Stopping again here also covers the path where the test passed and both were
				// already stopped.
				channel.Stop();
				server.Stop();
			}
		}

		[Fact]
		public void ClientDropsACorruptPacketAndReadsTheNextConnection()
		{
			var port = Bus.FreePort();
			// A bare listener plays the server so that raw bytes can be sent.
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			var channel = new MessageChannel("127.0.0.1", port, 5);
			var received = new ConcurrentQueue<Message>();
			channel.OnMessage += received.Enqueue;
			try
			{
				channel.Start();
				using (var first = listener.AcceptTcpClient())
				{
					// a packet whose string length is corrupt: the client drops the connection
					var bad = new byte[29];
					BitConverter.GetBytes(25).CopyTo(bad, 0);
					// The STRING tag sits at byte 24, and bytes 25 to 28 hold -1 as that string's
					// length.
					bad[24] = (byte)ParamType.STRING;
					BitConverter.GetBytes(-1).CopyTo(bad, 25);
					first.GetStream().Write(bad, 0, bad.Length);
					first.ReceiveTimeout = 5000;
					// Blocks until the client closes the connection. If it hasn't closed within 5
					// seconds, the timeout throws.
					first.GetStream().Read(new byte[1], 0, 1);
				}
				// This accept is the client's reconnect after it dropped the first connection.
				using (var second = listener.AcceptTcpClient())
				{
					var good = MessageSerializer.Serialize(new Message(null, 0, 3, 4, 250, ErrorCode.OK, new object[] { "text" }));
					second.GetStream().Write(good, 0, good.Length);
					// A message serialized by the library must reach OnMessage over the new
					// connection.
					Bus.WaitUntil(() => received.Count == 1);
				}
			}
			finally
			{
				channel.Stop();
				listener.Stop();
			}
		}
	}
}
