/*
 * Checks the InfluxDB writers against influxd running on the local port from WELRAVIK_INFLUX_PORT,
 * 18086 by default. InfluxService must store a detector state and a probe value, start and stop
 * with no database listening, and InfluxLogger must write log lines. Rows reads results back
 * through the HTTP query endpoint of the welravik database. The tests that read back tag their
 * data with a fresh GUID, so rows from other runs do not match.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using PlantScreen.Services.Influx;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Welravik.Server.Services.DFStore;
using SOLRENEX.Welravik.Server.Services.Influx;
using SOLRENEX.Welravik.Server.Services.Monitor;
using Xunit;

namespace Welravik.Tests
{
	public class InfluxTests
	{
		static readonly string Url = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WELRAVIK_INFLUX_PORT") ?? "18086");

		/// <summary>The rows influxd returns for a query on the database the server writes to</summary>
		static JArray Rows(string query)
		{
			using (var web = new WebClient { Proxy = null })
			{
				// The query goes URL-escaped into the q parameter of the /query endpoint.
				var json = JObject.Parse(web.DownloadString(Url + "/query?db=welravik&q=" + Uri.EscapeDataString(query)));
				// Values of the first series; with no series, the null-conditionals yield null and
				// an empty array is returned.
				return (JArray)json["results"][0]["series"]?[0]?["values"] ?? new JArray();
			}
		}

		[Fact]
		public void InfluxServiceWritesDetectorStateAndProbeValue()
		{
			var device = "chamber-" + Guid.NewGuid().ToString("N");
			var dir = Bus.NewDir();
			// Helpers from MonitorTests build the pool and register temp and door with it.
			var pool = MonitorTests.NewPool();
			var temp = new IntProp("temp", 20);
			var door = new BoolProp("door", false);
			MonitorTests.Source(pool, temp, door);
			// The df-store section maps temp to a Temperature column, the monitor rule raises an
			// error when door is true, and influxdb points at the test server.
			var cfg = XElement.Parse("<device name='" + device + "' port='0'>"
				+ "<service name='df-store' type='df-store'><variables><from source='plc'><var name='temp' column='Temperature'/></from></variables></service>"
				+ "<service name='monitor'><rules><from source='plc'><rule name='door' type='error' level='true' caption='Door' message='Door open'/></from></rules></service>"
				+ "<service name='influxdb' type='influxdb'><url>" + Url + "</url><user>welravik</user><pswd>welravik</pswd></service>"
				+ "</device>").Elements().ToArray();
			new DFStoreService(pool, new DFStoreConfig(cfg[0]), dir);
			new MonitorService(pool, new MonitorConfig(cfg[1]), dir);
			new InfluxService(pool, new InfluxConfig(cfg[2]), dir);
			pool.Start();

			// The door opens and temp changes to 27 while the pool runs; the pool is stopped
			// before the rows are read.
			door.Set(true);
			temp.Set(27);
			pool.Stop();

			// The detector is tagged source.rule, and its state column holds the detector state as
			// an int.
			var state = Rows("SELECT last(state) FROM plant_services WHERE device='" + device + "' AND detector='plc.door'").Single();
			Assert.Equal((int)Detector.DetectorState.error, (int)state[1]);
			var probe = Rows("SELECT last(value) FROM plant_probes WHERE device='" + device + "' AND probe='temp'").Single();
			Assert.Equal(27.0, (double)probe[1]);
			// The probe row's timestamp must be within a minute of now, in UTC.
			Assert.True(DateTime.UtcNow - (DateTime)probe[0] < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public void InfluxServiceStartsAndStopsWhileTheDatabaseIsDown()
		{
			// the client of the database is made once per process: this one goes to a port where nothing listens
			var instance = typeof(InfluxWrapper).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			instance.SetValue(null, null);
			try
			{
				var pool = MonitorTests.NewPool();
				var cfg = XElement.Parse("<device name='down' port='0'><service name='influxdb' type='influxdb'><url>http://127.0.0.1:" + Bus.FreePort() + "</url><user>welravik</user><pswd>welravik</pswd></service></device>").Elements().First();
				var influx = new InfluxService(pool, new InfluxConfig(cfg), Bus.NewDir());
				pool.Start();
				// The service must still reach READY and then STOPPED with the database
				// unreachable.
				Assert.Equal(SOLRENEX.ServiceModel.ModuleState.READY, influx.State);
				pool.Stop();
				Assert.Equal(SOLRENEX.ServiceModel.ModuleState.STOPPED, influx.State);
			}
			finally
			{
				instance.SetValue(null, null);
			}
		}

		[Fact]
		public void InfluxLoggerWritesEveryLineButDebug()
		{
			// A fresh component tag keeps rows from earlier runs out of the query.
			var component = "InfluxTests" + Guid.NewGuid().ToString("N");
			var sink = new InfluxLogger(Url, "welravik", "welravik");
			var log = Logger.GetLogger(component);
			Logger.Add(sink);
			// The line break should be stored as <br>, and the Debug line not at all, so two rows
			// come back in order.
			log.Warn("first" + Environment.NewLine + "detail");
			log.Error("second");
			log.Debug("not written");
			Logger.Remove(sink);

			// Item 0 of each row is the time, followed by the message and level columns in the
			// order selected.
			var rows = Rows("SELECT message, \"level\" FROM plant_log WHERE component='" + component + "'");
			Assert.Equal(new[] { "first<br>detail WARN", "second ERROR" }, rows.Select(r => r[1] + " " + r[2]));
		}
	}
}
