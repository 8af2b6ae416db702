using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Welravik.Server;
using SOLRENEX.Welravik.Server.Services;
using SOLRENEX.Welravik.Server.Services.SmtpReport;
using Xunit;
using Client = SOLRENEX.ServiceModel.MsgBus.Client;

namespace Welravik.Tests
{
	public class ServerTests
	{
		/// <summary>config/configure.xml (copied next to the exe by the build) with the test's ports, in a new data folder</summary>
		internal static string SampleConfig(string dir, int busPort)
		{
			var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configure.xml"))
				.Replace("13306", Environment.GetEnvironmentVariable("WELRAVIK_MYSQL_PORT") ?? "13306")
				.Replace("18086", Environment.GetEnvironmentVariable("WELRAVIK_INFLUX_PORT") ?? "18086")
				.Replace("port=\"17100\"", "port=\"" + busPort + "\"");
			var file = Path.Combine(dir, "configure.xml");
			File.WriteAllText(file, text);
			return file;
		}

		internal static WelravikServer Create(string dir, string file)
		{
			// PlcCreator keeps one PLC for all the servers of a process: each test server gets its own
			typeof(SOLRENEX.Welravik.Server.Services.PLC.PlcCreator).GetField("plc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			return new WelravikServer(dir, file, XConfig.ParseFile(file).GetSection<DeviceConfig>("device"));
		}

		[Fact]
		public void SampleConfigServerStartsEveryServiceOpensEachByNameOverTcpAndStopsThem()
		{
			var dir = Bus.NewDir();
			var port = Bus.FreePort();
			var file = SampleConfig(dir, port);
			var names = XDocument.Load(file).Root.Element("device").Elements("service").Select(e => (string)e.Attribute("name")).ToArray();
			var server = Create(dir, file);

			var services = server.pool.TryGetServices<IService>();
			Assert.Equal(names.Length + 1, services.Length);
			Assert.DoesNotContain(null, new object[] { server.kerberos, server.login, server.lightCalibration, server.mail, server.gsm, server.monitor, server.TryGetService<SmtpReportService>() });

			server.Start();
			try
			{
				var channel = new MessageChannel("127.0.0.1", port, 5);
				var clients = names.Select(name => new Client.Service(channel, name, name)).ToArray();
				channel.Start();
				Bus.WaitUntil(() => clients.All(c => c.Openned), 20);
				Assert.NotEqual(ErrorCode.OK, channel.Query(MessageBuilder.CreateQuery(0, 1, ServiceCommand.OPEN, "nothing", "nothing")).Error);
				channel.Stop();
			}
			finally
			{
				server.Stop();
			}
			Assert.All(services, s => Assert.Equal(ModuleState.STOPPED, s.State));
		}

		[Fact]
		public void UnknownClassidOrTypeIsRefusedByName()
		{
			var dir = Bus.NewDir();
			foreach (var attr in new[] { "classid=\"No.Such.Service\"", "type=\"no-such-type\"" })
			{
				var file = Path.Combine(dir, "configure.xml");
				File.WriteAllText(file, "<configuration><device name=\"t\" port=\"" + Bus.FreePort() + "\"><service name=\"x\" " + attr + "/></device></configuration>");
				var e = Assert.ThrowsAny<Exception>(() => Create(dir, file));
				Assert.Contains(attr.Split('"')[1], e.Message);
			}
		}
	}
}
