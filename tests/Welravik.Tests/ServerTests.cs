/*
 * Tests that build a WelravikServer from a configure.xml and test the regulators it runs.
 * SampleConfig copies the sample config into the test folder. It takes the database ports from
 * environment variables and replaces the bus port with a free one. Create clears the PLC kept in a
 * static field before each server and builds the server from the file's device section. Server
 * tests stop the server in finally, so it stops even when an assert fails.
 */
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
using Clients = SOLRENEX.Welravik.ClientServices;

namespace Welravik.Tests
{
	public class ServerTests
	{
		/// <summary>config/configure.xml (copied next to the exe by the build) with the test's ports, in a new data folder</summary>
		internal static string SampleConfig(string dir, int busPort)
		{
			// Each value is left unchanged when its environment variable is unset. Only the
			// attribute form of the bus port is replaced.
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
			// The service names as the config file lists them.
			var names = XDocument.Load(file).Root.Element("device").Elements("service").Select(e => (string)e.Attribute("name")).ToArray();
			var server = Create(dir, file);

			var services = server.pool.TryGetServices<IService>();
			// The pool holds one more service than the file names.
			Assert.Equal(names.Length + 1, services.Length);
			Assert.DoesNotContain(null, new object[] { server.kerberos, server.login, server.lightCalibration, server.mail, server.gsm, server.monitor, server.TryGetService<SmtpReportService>() });

			server.Start();
			try
			{
				var channel = new MessageChannel("127.0.0.1", port, 5);
				// Each client opens a service by its configured name over the same TCP channel.
				var clients = names.Select(name => new Client.Service(channel, name, name)).ToArray();
				channel.Start();
				Bus.WaitUntil(() => clients.All(c => c.Openned), 20);
				// Opening a name that no service has is answered with an error, not OK.
				Assert.NotEqual(ErrorCode.OK, channel.Query(MessageBuilder.CreateQuery(0, 1, ServiceCommand.OPEN, "nothing", "nothing")).Error);
				channel.Stop();
			}
			finally
			{
				server.Stop();
			}
			// After Stop every service of the pool reports STOPPED.
			Assert.All(services, s => Assert.Equal(ModuleState.STOPPED, s.State));
		}

		[Fact]
		public void PidRegulatorDerivativeDampsARisingMeasurement()
		{
			var input = new Prop<double>("t", 20.0);
			var output = new Prop<double>("power", 50.0);
			var pid = new SOLRENEX.Hardware.Common.PidRegulator("pid", input, output, 0, 100, 0, 0, 1);
			// The setpoint 30 is above the measurement 20, which gives a first output. The
			// measurement then rises to 25, and the second output must be lower than the first.
			pid.Set(30.0);
			pid.Regulate();
			var before = output.Value;
			input.Set(25.0);
			pid.Regulate();
			Assert.True(output.Value < before);
		}

		[Fact]
		public void SampleChamberRegulatorsMoveTheHeaterAndTheLedLightWhileAProtocolRuns()
		{
			var dir = Bus.NewDir();
			var port = Bus.FreePort();
			var server = Create(dir, SampleConfig(dir, port));
			var pool = server.pool;
			server.Start();
			var channel = new MessageChannel("127.0.0.1", port, 5);
			try
			{
				var welravik = new Clients.WelravikService(channel, "welravik");
				channel.Start();
				Bus.WaitUntil(() => welravik.Openned, 20);
				// A constant one-hour phase keeps the protocol busy while the regulators are
				// checked.
				welravik.Protocol.Set(@"{ ""repeat"": 1, ""logic"": """", ""sections"": [ { ""parts"": [ { ""group-name"": ""RH"", ""type"": ""rh"", ""union-tag"": ""rh"",
					""unit"": ""%"", ""vars"": [ ""humidity"" ], ""phases"": [ { ""type"": ""const"", ""value"": 500, ""duration"": ""01:00:00"" } ] } ] } ] }");
				Assert.True(welravik.StartProtocol(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)));
				Bus.WaitUntil(() => welravik.Busy.Value);

				// White1 starts at 20 so a rise can be seen. The heating and led targets are set
				// 100 above the current plc readings, which pushes both outputs up.
				pool.GetProperty("plc.White1").Set(20.0);
				pool.GetProperty("welravik.heating").Set(pool.GetProperty("plc.t_actual").Get<int>() + 100.0);
				pool.GetProperty("welravik.led").Set(pool.GetProperty("plc.par").Get<int>() + 100.0);
				Bus.WaitUntil(() => (int)pool.GetProperty("plc.heater").Get() > 0 && (double)pool.GetProperty("plc.White1").Get() > 20);
				// The Fail sub-property of each regulator property stays false.
				Assert.All(new[] { "heating", "led" }, name => Assert.False(((Prop<bool>)pool.GetProperty("welravik." + name).Resolve("Fail")).Value));
			}
			finally
			{
				channel.Stop();
				server.Stop();
			}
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
				// Split('"')[1] takes the attribute value, such as No.Such.Service, which the
				// exception message must name.
				Assert.Contains(attr.Split('"')[1], e.Message);
			}
		}

		[Fact]
		public void EachDeviceOfAFileGetsItsOwnServices()
		{
			var dir = Bus.NewDir();
			var file = Path.Combine(dir, "configure.xml");
			File.WriteAllText(file, "<configuration><device name=\"a\" port=\"" + Bus.FreePort() + "\"><service name=\"x\" type=\"no-such-type\"/></device>"
				+ "<device name=\"b\" port=\"" + Bus.FreePort() + "\"/></configuration>");
			// "device[2]" selects device b, so device a's unknown type is never built. The pool
			// then holds only the one service the server adds by itself.
			var server = new WelravikServer(dir, file, XConfig.ParseFile(file).GetSection<DeviceConfig>("device[2]"));
			Assert.Single(server.pool.TryGetServices<IService>());
		}
	}
}
