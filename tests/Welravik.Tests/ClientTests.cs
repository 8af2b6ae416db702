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
using Xunit;

namespace Welravik.Tests
{
	public class ClientTests
	{
		[Fact]
		public void LightsMonitorCountsHoursFromLightStateAndKeepsSetValues()
		{
			var path = AuthTests.NewFolder();
			var port = Bus.FreePort();
			var server = new MessageServer(new TcpServer(port));
			var pool = new PoolService(server);
			var plc = new Service(pool, "plc");
			var white = new Light("White1", new IntProp("White1", 0), 0, 1000, 50);
			plc.Insert(white, true);
			var cfg = new LightsMonitorConfig(XElement.Parse(
				"<service name='lights' type='lights-monitor'><light type='LED' index='1' source='plc.White1'/></service>"));
			new LightsMonitorService(pool, cfg, path);
			server.Start();
			pool.Start();
			var channel = new MessageChannel("127.0.0.1", port, 5);
			try
			{
				var client = new Clients.LightsMonitorService(channel, "lights");
				channel.Start();
				Bus.WaitUntil(() => client.Openned);

				client.SetUptime("LED", 1, 120);
				white.Set(40.0);
				System.Threading.Thread.Sleep(100);
				white.Set(0.0);
				var hours = (double)JArray.Parse(client.ReadUptimes()).Single(l => (string)l["Type"] == "LED" && (int)l["Index"] == 1)["Hours"];
				Assert.InRange(hours, 120.00001, 120.01);
				Assert.Throws<System.Exception>(() => { client.SetUptime("UV", 1, 5); });

				var saved = (double)JArray.Parse(File.ReadAllText(Path.Combine(path, "lights.json")))[0]["Hours"];
				Assert.Equal(hours, saved, 3);
			}
			finally
			{
				channel.Stop();
				server.Stop();
			}
		}
	}
}
