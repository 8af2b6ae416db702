using System;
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
			return Directory.CreateDirectory(Path.Combine(root, "tests", Guid.NewGuid().ToString("N"))).FullName;
		}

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
		class Thermo : Service
		{
			public readonly IntProp Temp = new IntProp("temp", 21);

			public Thermo(IPoolService pool) : base(pool, "thermo")
			{
				Insert(Temp, true);
			}
		}

		class ThermoClient : Client.Service
		{
			public readonly Client.IntProp Temp;

			public ThermoClient(IChannel<Message> channel) : base(channel, "thermo", "thermo")
			{
				Temp = new Client.IntProp(this, "temp");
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
				Bus.WaitUntil(() => client.Openned && client.Temp.Value == 21);
				Assert.Equal(thermo.ID, client.ServiceID);

				client.Temp.Set(30);
				Bus.WaitUntil(() => thermo.Temp.Value == 30 && client.Temp.Value == 30);

				thermo.Temp.Set(25);
				Bus.WaitUntil(() => client.Temp.Value == 25);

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
				Bus.WaitUntil(() => client.Openned && client.ServiceID == thermo.ID, 20);
			}
			finally
			{
				channel.Stop();
				server.Stop();
			}
		}
	}
}
