/*
 * Drives server services through their client proxies in SOLRENEX.Welravik.ClientServices over
 * TCP. The first test builds a small pool by hand: a plc service holding one light and a lights
 * monitor reading it. It then checks the counted hours through the client and in lights.json. The
 * second builds the whole server from ServerTests' sample config, edited for a shorter period and
 * two extra PLC entries, and uses each of nine proxies in turn.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Light = SOLRENEX.Hardware.Common.Light;
using SOLRENEX.ServiceModel.IO.Tcp;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using Clients = SOLRENEX.Welravik.ClientServices;
using SOLRENEX.Welravik.Server.Services.LightsMonitor;
using SOLRENEX.Smtp;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Welravik.Server.Services.Gsm;
using Xunit;

namespace Welravik.Tests
{
	public class ClientTests
	{
		[Fact]
		public void LightsMonitorCountsHoursFromLightStateAndKeepsSetValues()
		{
			var path = Bus.NewDir();
			var port = Bus.FreePort();
			var server = new MessageServer(new TcpServer(port));
			var pool = new PoolService(server);
			var plc = new Service(pool, "plc");
			var white = new Light("White1", new IntProp("White1", 0), 0, 1000, 50);
			plc.Insert(white, true);
			// Maps LED number 1 to the White1 light of the plc service.
			var cfg = new LightsMonitorConfig(XElement.Parse(
				"<service name='lights' type='lights-monitor'><light type='LED' index='1' source='plc.White1'/></service>"));
			// The service is not kept in a variable; the test reaches it only through the client
			// and its lights.json.
			new LightsMonitorService(pool, cfg, path);
			server.Start();
			pool.Start();
			var channel = new MessageChannel("127.0.0.1", port, 5);
			try
			{
				var client = new Clients.LightsMonitorService(channel, "lights");
				channel.Start();
				Bus.WaitUntil(() => client.Openned);

				// Sets the hours to 120 and turns the light on for about 100 ms. That adds about
				// 0.000028 h, giving 120.000028, which lies between 120.00001 and 120.01.
				client.SetUptime("LED", 1, 120);
				white.Set(40.0);
				System.Threading.Thread.Sleep(100);
				white.Set(0.0);
				var hours = (double)JArray.Parse(client.ReadUptimes()).Single(l => (string)l["Type"] == "LED" && (int)l["Index"] == 1)["Hours"];
				Assert.InRange(hours, 120.00001, 120.01);
				// UV number 1 is not configured. Assert.Throws needs the exact type
				// System.Exception, not a subclass.
				Assert.Throws<System.Exception>(() => { client.SetUptime("UV", 1, 5); });

				var saved = (double)JArray.Parse(File.ReadAllText(Path.Combine(path, "lights.json")))[0]["Hours"];
				// The saved file must agree with the client's reading to 3 decimals.
				Assert.Equal(hours, saved, 3);
			}
			finally
			{
				channel.Stop();
				server.Stop();
			}
		}
	
		[Fact]
		public void EveryProxyAnswersAsTheServerFromTheSampleConfigHoldsIt()
		{
			// The mail settings from MailTests are written before the server is built.
			MailTests.SinkSettings().Write(SmtpConst.REGISTRY_KEY);
			var dir = Bus.NewDir();
			var port = Bus.FreePort();
			var file = ServerTests.SampleConfig(dir, port);
			// Shortens the period from one minute to one second. It also adds ConsumAll at address
			// 18 and UV4 at address 22 just before the standby element.
			File.WriteAllText(file, File.ReadAllText(file).Replace("<period>00:01:00</period>", "<period>00:00:01</period>")
				.Replace("<plcbool name=\"standby\"", "<plcint name=\"ConsumAll\" addr=\"18\" mode=\"r\"/><light name=\"UV4\" addr=\"22\" min=\"0\" max=\"1000\" mode=\"rw\"/><plcbool name=\"standby\""));
			var server = ServerTests.Create(dir, file);
			server.Start();
			var channel = new MessageChannel("127.0.0.1", port, 5);
			try
			{
				var kerberos = new Clients.WelravikKerberos(channel);
				var plc = new Clients.PlcService(channel);
				var welravik = new Clients.WelravikService3(channel, "<config/>", plc);
				var storage = new Clients.ProtocolStorageService(channel, "protocols");
				var dfstore = new Clients.DFStoreService(channel, "dfstore");
				var spectrum = new Clients.SpectrumService(channel, "spectrum");
				var gsm = new Clients.GsmService(channel);
				var mail = new Clients.MailService(channel);
				var lights = new Clients.LightsMonitorService(channel, "lights");
				channel.Start();
				// All nine proxies must open, with 20 seconds allowed.
				Bus.WaitUntil(() => new SOLRENEX.ServiceModel.MsgBus.Client.Service[] { kerberos, welravik, storage, dfstore, spectrum, plc, gsm, mail, lights }.All(c => c.Openned), 20);

				// On the fresh folder no user is stored, so sysroot with an empty password passes
				// with System.
				Assert.Equal(new[] { Clients.FytoPermision.System }, kerberos.CheckUser("sysroot", ""));

				var protocol = @"{ ""repeat"": 1, ""logic"": """", ""sections"": [ { ""parts"": [ { ""group-name"": ""T"", ""type"": ""temp"", ""union-tag"": ""t"",
					""unit"": ""C"", ""vars"": [ ""temperature"" ], ""phases"": [ { ""type"": ""const"", ""value"": 222, ""duration"": ""01:00:00"" } ] } ] } ] }";
				welravik.Protocol.Set(protocol);
				Assert.True(welravik.StartProtocol(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)));
				// 222.Equals compares with an int, so this passes only once plc.t_set holds a
				// boxed int 222, not 222.0.
				Bus.WaitUntil(() => welravik.Busy.Value && 222.Equals(server.pool.GetProperty("plc.t_set").Get()));
				Assert.True(welravik.StopProtocol());
				Bus.WaitUntil(() => !welravik.Busy.Value);

				storage.Store(new ProtocolSlot { Order = 3, Name = "slot three", Protocol = protocol });
				Assert.Equal("slot three", storage.Read(3).Name);
				Assert.Equal("slot three", storage.ReadSlots().Single(slot => slot.Order == 3).Name);

				// the day file gets a line every 60 s: run the timer faster
				((System.Timers.Timer)typeof(SOLRENEX.Welravik.Server.Services.DFStore.DFStoreService).GetField("DataTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.GetValue(server.TryGetService<SOLRENEX.Welravik.Server.Services.DFStore.DFStoreService>())).Interval = 100;
				// ?. and ?? 0 count a missing day file as empty, so the wait keeps polling instead
				// of throwing.
				Bus.WaitUntil(() => (dfstore.GetFile(DateTime.Now)?.Length ?? 0) > 0);
				// The day file's first line is its header, which begins with "Date".
				Assert.StartsWith("Date", new StreamReader(dfstore.GetFile(DateTime.Now)).ReadLine());

				Bus.WaitUntil(() => spectrum.LastSpectrum != null);

				plc.Light2.Percent.Set(40.0);
				// Light2 on the client maps to plc.White2percent on the server, and the value also
				// comes back to the client.
				Bus.WaitUntil(() => 40.0.Equals(server.pool.GetProperty("plc.White2percent").Get()) && plc.Light2.Percent.Value == 40.0);
				welravik.UV[3].Percent.Set(30.0);
				// UV index 3 is the UV4 light added to the config above.
				Bus.WaitUntil(() => 30.0.Equals(server.pool.GetProperty("plc.UV4percent").Get()));
				((SOLRENEX.Hardware.PLC.Fake.FakeIO)server.TryGetService<SOLRENEX.Welravik.Server.Services.PLC.PlcService>().plc)[18] = 77;
				// 77 written to fake PLC address 18 must reach ConsumAll, which the edited config
				// reads from that address.
				Bus.WaitUntil(() => welravik.ConsumAll.Value == 77);
				// Asserts that the Code values of the service 3 and service 4 proxies add up to 0.
				Assert.Equal(0, welravik.Code.Value + new Clients.WelravikService4(channel, "<config/>", plc).Code.Value);

				// Counts the sent SMS first, so the check after SendSMS expects exactly one more.
				var sent = MonitorTests.SentSms((GsmService)server.gsm);
				Assert.True(gsm.TestPresent());
				gsm.AddPhone("123456789", "lab");
				Assert.Contains("123456789", gsm.GetNumbers());
				gsm.SendSMS("123456789", "subject", "body");
				Assert.Equal(sent + 1, MonitorTests.SentSms((GsmService)server.gsm));

				// A Guid in the subject lets WaitForMail find this message and no other.
				var subject = "client " + Guid.NewGuid().ToString("N");
				mail.SendEmail("lab@test.example", subject, "body");
				Assert.NotNull(MailTests.WaitForMail(subject));

				lights.SetUptime("LED", 1, 7);
				// Reads entry 0, the only light the sample config's lights service is checked for
				// here; 7 hours plus any time counted since must stay under 7.1.
				Assert.InRange((double)JArray.Parse(lights.ReadUptimes())[0]["Hours"], 7, 7.1);
			}
			finally
			{
				// Stops the channel and server even when an assertion fails.
				channel.Stop();
				server.Stop();
			}
		}
	}
}
