/*
 * Tests for the storage services, each run on a ProtoBus pool: protocol slots kept in slots.txt,
 * the MySQL db-storage service and the day-file store. The db test needs a MySQL server on the
 * local machine, on the port from WELRAVIK_MYSQL_PORT, with the climate and log tables. Db, Sql
 * and Rows open a new connection for each call and dispose it afterwards. Each test builds its
 * service from config XML, starts the pool, drives it with client queries or property changes, and
 * stops the pool. It then checks what reached the disk or the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Welravik.Server.Services.DbStorage;
using SOLRENEX.Welravik.Server.Services.DFStore;
using SOLRENEX.Welravik.Server.Services.ProtocolManager;
using Xunit;

namespace Welravik.Tests
{
	public class StorageTests
	{
		static readonly string MysqlPort = Environment.GetEnvironmentVariable("WELRAVIK_MYSQL_PORT") ?? "13306";

		[Fact]
		public void ProtocolSlotsStoreReadAndSurviveRestart()
		{
			var dir = Bus.NewDir();
			var xml = ProtoBus.ServiceXml("<device name='t' port='1'><service type='protocol-storage' name='protocols'/></device>");
			var bus = new ProtoBus();
			var storage = new ProtocolStorage(bus.Pool, new ProtocolStorageConfig(xml), dir);
			bus.Pool.Start();

			// Order 3 shows up at index 2 of the list read back, so orders count from 1.
			var slot = new ProtocolSlot { Order = 3, Name = "tomato", Protocol = "{}", Description = "d" };
			Assert.Equal(ErrorCode.OK, bus.Ask(storage, 500, JsonConvert.SerializeObject(slot)).Error);
			var read = bus.Ask(storage, 501, 3);
			Assert.Equal("tomato", JsonConvert.DeserializeObject<ProtocolSlot>((string)read.Payload[0]).Name);
			bus.Pool.Stop();

			// A second pool and storage over the same folder read the stored slots back from disk.
			var bus2 = new ProtoBus();
			var storage2 = new ProtocolStorage(bus2.Pool, new ProtocolStorageConfig(xml), dir);
			bus2.Pool.Start();
			var slots = JsonConvert.DeserializeObject<ProtocolSlot[]>((string)bus2.Ask(storage2, 502).Payload[0]);
			// The list always has 100 slots, and order 101 lies past them and is refused.
			Assert.Equal(100, slots.Length);
			Assert.Equal(new[] { "tomato", "{}", "d" }, new[] { slots[2].Name, slots[2].Protocol, slots[2].Description });
			Assert.True(slots[3].IsEmpty);
			Assert.NotEqual(ErrorCode.OK, bus2.Ask(storage2, 501, 101).Error);
			// a store whose slots file can't be written is answered with an error, not OK
			Directory.Move(dir, dir + ".moved");
			var reply = bus2.Ask(storage2, 500, JsonConvert.SerializeObject(slot));
			// The first message in Sent with the reply's SeqID holds the answer that is checked.
			Assert.NotEqual(ErrorCode.OK, bus2.Sent.First(m => m.SeqID == reply.SeqID).Error);
			Directory.Move(dir + ".moved", dir);
			bus2.Pool.Stop();

			// a slots file that can't be read is not overwritten: a store is answered with an error
			var file = Path.Combine(dir, "slots.txt");
			// The first 100 characters of the file leave it truncated, so it can't be read back.
			var broken = File.ReadAllText(file).Substring(0, 100);
			File.WriteAllText(file, broken);
			var bus3 = new ProtoBus();
			var storage3 = new ProtocolStorage(bus3.Pool, new ProtocolStorageConfig(xml), dir);
			bus3.Pool.Start();
			Assert.NotEqual(ErrorCode.OK, bus3.Ask(storage3, 500, JsonConvert.SerializeObject(slot)).Error);
			Assert.Equal(broken, File.ReadAllText(file));
			bus3.Pool.Stop();
		}

		static MySqlConnection Db()
		{
			var conn = new MySqlConnection("Server=127.0.0.1;Port=" + MysqlPort + ";Database=welravik;Uid=welravik;Pwd=welravik");
			conn.Open();
			return conn;
		}

		static void Sql(params string[] texts)
		{
			using (var conn = Db())
				foreach (var text in texts)
					new MySqlCommand(text, conn).ExecuteNonQuery();
		}

		/// <summary>
		/// Collects every column of every row as an object array, in reader order.
		/// </summary>
		static List<object[]> Rows(string text)
		{
			var rows = new List<object[]>();
			using (var conn = Db())
			using (var reader = new MySqlCommand(text, conn).ExecuteReader())
				while (reader.Read())
				{
					var row = new object[reader.FieldCount];
					reader.GetValues(row);
					rows.Add(row);
				}
			return rows;
		}

		[Fact]
		public void DbStorageWritesRowsPerPeriodAndOnChangeAndLogRowsAtItsLevel()
		{
			// climate and log come from sql/20_storage.sql; the humidity column of the new table must be added
			var change = "rh_" + Guid.NewGuid().ToString("N");
			// Climate is emptied so that only this run's rows are counted.
			Sql("TRUNCATE TABLE climate", "CREATE TABLE " + change + " (`date` DATETIME NOT NULL)");
			// Climate is written every 0.3 s, with Temp divided by 10. The second table has a
			// one-hour period and atchange, so it gets rows only on changes. The logger writes
			// warn and above to the log table.
			var xml = ProtoBus.ServiceXml("<device name='t' port='1'><dbAccess><dbName>welravik</dbName>" +
				"<dbAddress>127.0.0.1</dbAddress><dbPort>" + MysqlPort + "</dbPort><userName>welravik</userName>" +
				"<password>welravik</password></dbAccess><service type='db-storage' name='db'>" +
				"<table name='climate' period='00:00:00.3'><variables><from source='plc'>" +
				"<var name='Temp' column='temperature' type='FLOAT' divide='10'/><var name='Lights' column='light' type='FLOAT'/>" +
				"</from></variables></table>" +
				"<table name='" + change + "' period='01:00:00' atchange='true'><variables>" +
				"<var name='plc.Rh' column='humidity' type='FLOAT'/></variables></table>" +
				"<logger level='warn' table='log'/></service></device>");
			var bus = new ProtoBus();
			var plc = new Service(bus.Pool, "plc");
			var rh = new DoubleProp("Rh", 40);
			plc.Insert(new IntProp("Temp", 215), true);
			plc.Insert(new BoolProp("Lights", true), true);
			plc.Insert(rh, true);
			var db = new DbStorageService(bus.Pool, new DbStorageServiceConfig(xml), Bus.NewDir());
			bus.Pool.Start();

			rh.Set(55.5);
			rh.Set(60);
			var mark = Guid.NewGuid().ToString("N");
			var log = Logger.GetLogger("DbStorageTest");
			log.Info("info " + mark);
			log.Warn("warn " + mark);
			// One second at a 0.3 s period allows between 2 and 4 climate rows.
			Thread.Sleep(1000);
			bus.Pool.Stop();

			var climate = Rows("SELECT temperature, light FROM climate");
			Assert.InRange(climate.Count, 2, 4);
			// Temp 215 divided by 10 is 21.5, and a true Lights is stored as 1.
			Assert.All(climate, r => Assert.Equal(new object[] { 21.5f, 1f }, r));
			// Only the two changes, 55.5 and 60, are stored; the starting 40 writes no row within
			// the one-hour period.
			Assert.Equal(new object[] { 55.5f, 60f }, Rows("SELECT humidity FROM " + change).Select(r => r[0]));
			Sql("DROP TABLE " + change);
			// The info line is below the logger's warn level, so only the warn line is stored.
			Assert.Equal(new[] { "WARN warn " + mark }, Rows("SELECT `level`, `text`, `from` FROM log WHERE `text` LIKE '%" + mark + "'")
				.Select(r => r[0] + " " + r[1]));
			Assert.False((bool)db.GetProperty("Fail").Get());
		}

		[Fact]
		public void DFStoreWritesTheDayFileUntilStopAndAnswers350WithItsBytes()
		{
			var dir = Bus.NewDir();
			var xml = ProtoBus.ServiceXml("<device name='t' port='1'><service type='df-store' name='dfstore'><variables>" +
				"<from source='plc'><var name='Temp' column='T'/><var name='Rh'/></from></variables></service></device>");
			var bus = new ProtoBus();
			var plc = new Service(bus.Pool, "plc");
			plc.Insert(new IntProp("Temp", 21), true);
			plc.Insert(new IntProp("Rh", 40), true);
			var store = new DFStoreService(bus.Pool, new DFStoreConfig(xml), dir);
			bus.Pool.Start();
			// the service writes a line every 60 s: run its timer faster
			((System.Timers.Timer)typeof(DFStoreService).GetField("DataTimer", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(store)).Interval = 100;

			var file = Path.Combine(dir, "data", DateTime.Now.ToString("d.MM.yyyy", CultureInfo.InvariantCulture) + ".csv");
			// A header line plus at least two data lines.
			Bus.WaitUntil(() => File.Exists(file) && File.ReadAllLines(file).Length >= 3);
			// A payload that doesn't parse as a date is refused with INVALID_PARAM_TYPE.
			Assert.Equal(ErrorCode.INVALID_PARAM_TYPE, bus.Ask(store, 350, "no date").Error);
			bus.Pool.Stop();
			var bytes = File.ReadAllBytes(file);
			// At a 100 ms timer, 300 ms would add lines if writing still ran after Stop.
			Thread.Sleep(300);
			Assert.Equal(bytes, File.ReadAllBytes(file));

			// The header uses the column attribute T for Temp, and the property name for Rh, which
			// has no column. Every data line ends with the tab-separated values 21 and 40.
			var lines = Encoding.UTF8.GetString(bytes).TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
			Assert.Equal("Date\tT\tRh", lines[0]);
			Assert.All(lines.Skip(1), l => Assert.EndsWith("\t21\t40", l));
			var query = MessageBuilder.CreateQuery(store.ID, 0, 350, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			// Execute is called directly rather than through Query, and the reply is picked from
			// Sent by SeqID.
			store.Execute(query);
			Assert.Equal(bytes, (byte[])bus.Sent.Last(m => m.SeqID == query.SeqID).Payload[0]);
		}
	}
}
