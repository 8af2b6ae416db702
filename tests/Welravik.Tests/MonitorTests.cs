/*
 * Tests for the monitor service. Each test builds a fresh pool, publishes properties from a
 * service named "plc", and creates a MonitorService whose rules read those properties. It then
 * changes the values and checks the detectors' states and signals, or the SMS and mail they cause.
 * Monitor wraps rule XML in a device section and passes a data folder, where the service keeps
 * rule.xml for its flags. SentSms reads the fake modem's counter through private fields, and the
 * mail checks read the sink file named by the mail tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Hardware.Gsm;
using SOLRENEX.Hardware.Gsm.Fake;
using SOLRENEX.Smtp;
using SOLRENEX.Welravik.Server.Services.Gsm;
using SOLRENEX.Welravik.Server.Services.Monitor;
using SOLRENEX.Welravik.Server.Services.Smtp;
using Xunit;
using State = SOLRENEX.Welravik.Server.Services.Monitor.Detector.DetectorState;

namespace Welravik.Tests
{
	public class MonitorTests
	{
		public static PoolService NewPool()
		{
			// Each call builds a new channel and pool, so tests share no services or properties.
			return new PoolService(new Channel<Message, MessageProcessor>(new MemoryTransport(), 16));
		}

		/// <summary>A service named "plc" publishing the properties, as the PLC service does</summary>
		public static Service Source(PoolService pool, params Property[] props)
		{
			var plc = new Service(pool, "plc");
			foreach (var prop in props)
				plc.Insert(prop, true);
			return plc;
		}

		/// <summary>A MonitorService built from its config section, with the rules over the "plc" properties</summary>
		static MonitorService Monitor(PoolService pool, string dir, string rules)
		{
			// Only the service element is handed to MonitorConfig. The rules sit under a from
			// element with source 'plc', so a rule named 'temp' reads that service's "temp"
			// property.
			var cfg = XElement.Parse("<device name='chamber' port='0'><service name='monitor'><info>Chamber 1</info>"
				+ "<rules><from source='plc'>" + rules + "</from></rules></service></device>").Element("service");
			return new MonitorService(pool, new MonitorConfig(cfg), dir);
		}

		static string MailLog()
		{
			return File.ReadAllText(MailTests.Sink);
		}

		/// <summary>The SMS count of the fake modem behind the GSM service</summary>
		internal static int SentSms(GsmService gsm)
		{
			// Reflection reaches the private "gsm" channel and then the "fakeModem" field of its
			// transport. This needs a config that names GsmFakeTransport as the fake, as the test
			// below does.
			var channel = (GsmChannel)typeof(GsmService).GetField("gsm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gsm);
			var modem = (FakeModem)typeof(GsmFakeTransport).GetField("fakeModem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(channel.Transport);
			return modem.SentSMS;
		}

		[Fact]
		public void TrippedRuleSendsSmsAndMailAsItsFlagsAsk()
		{
			var dir = Bus.NewDir();
			// A unique device name makes the subject and messages of this run unique in the shared
			// mail sink file.
			var device = "chamber-" + Guid.NewGuid().ToString("N");
			var temp = new IntProp("temp", 20);
			var door = new BoolProp("door", false);
			var pool = NewPool();
			Source(pool, temp, door);
			// Elements() returns the mail, gsm and monitor sections in document order, so cfg[0],
			// cfg[1] and cfg[2] line up with the constructors below.
			var cfg = XElement.Parse("<device name='" + device + "' port='0'>"
				+ "<service name='mail' classid='SOLRENEX.Welravik.Server.Services.Smtp.SmtpService'/>"
				+ "<service name='gsm' classid='SOLRENEX.Welravik.Server.Services.Gsm.GsmService' port='COM1' fake='SOLRENEX.Hardware.Gsm.Fake.GsmFakeTransport'/>"
				+ "<service name='monitor'><info>Chamber 1</info><rules><from source='plc'>"
				+ "<rule name='temp' type='error' max='30' message='Too hot " + device + "'/>"
				+ "<rule name='door' type='error' level='true' message='Door open " + device + "'/>"
				+ "</from></rules></service></device>").Elements().ToArray();
			var mail = new SmtpService(pool, new ServiceConfig(cfg[0]), dir);
			var gsm = new GsmService(pool, new GsmConfig(cfg[1]), dir);
			var monitor = new MonitorService(pool, new MonitorConfig(cfg[2]), dir);
			pool.Start();
			mail.Settings = MailTests.SinkSettings();
			mail.AddEmail("alerts@test.example");
			gsm.AddPhone("123456789", "operator");
			// Detectors follow the rule order of the XML, so index 0 is the temp rule; only that
			// rule gets the Email and Sms flags.
			monitor.detectors[0].Email = true;
			monitor.detectors[0].Sms = true;

			// Door open trips an error rule that has neither flag, so it sends nothing. Temp 31
			// passes max 30 and trips the flagged rule, which gives exactly one SMS and one mail.
			door.Set(true);
			temp.Set(31);
			pool.Stop();

			Assert.Equal(1, SentSms(gsm));
			var log = MailLog();
			// The subject is the device name and the rule type joined by a colon.
			Assert.Contains("Subject: " + device + ":error", log);
			Assert.Contains("Chamber 1", log);
			Assert.Contains("Too hot " + device, log);
			Assert.DoesNotContain("Door open " + device, log);
		}

		[Fact]
		public void RuleFlagsSurviveRestartThroughRuleXml()
		{
			var dir = Bus.NewDir();
			const string rule = "<rule name='temp' type='error' max='30' message='Too hot'/>";
			var pool = NewPool();
			Source(pool, new IntProp("temp", 20));
			// The pool is never started; setting Email alone writes the flags to rule.xml in dir.
			Monitor(pool, dir, rule).detectors.Single().Email = true;

			var again = NewPool();
			Source(again, new IntProp("temp", 20));
			// A second pool and monitor over the same folder read the flags back: Email stays set
			// and Sms keeps its default false.
			var det = Monitor(again, dir, rule).detectors.Single();
			Assert.True(File.Exists(Path.Combine(dir, "rule.xml")));
			Assert.True(det.Email);
			Assert.False(det.Sms);
		}

		[Fact]
		public void LevelRuleTripsBelowMinAndAboveMax()
		{
			var temp = new IntProp("temp", 20);
			var pool = NewPool();
			Source(pool, temp);
			var det = Monitor(pool, Bus.NewDir(), "<rule name='temp' type='warn' min='10' max='30' message='Temperature out of range'/>").detectors.Single();
			var signals = new List<State>();
			// A signal is recorded with the detector's state at the moment it fires.
			det.OnSignal += d => signals.Add(d.GetState());

			// Trace: 25 gives ok, 31 passes max and gives warn, and 32 stays warn and adds no
			// signal. Then 20 gives ok, and 9 is below min and gives warn.
			foreach (var value in new[] { 25, 31, 32, 20, 9 })
				temp.Set(value);

			Assert.Equal(new[] { State.ok, State.warn, State.ok, State.warn }, signals.ToArray());
			// The detector name is the source and the property joined by a dot.
			Assert.Equal("plc.temp", det.Name);
		}

		[Fact]
		public void BoolAndStateRulesFollowTheirProperties()
		{
			var door = new BoolProp("door", false);
			var hot = new BoolProp("hot", false);
			var fire = new BoolProp("fire", false);
			var pool = NewPool();
			Source(pool, door, hot, fire);
			// The state rule has no name; it watches wname for its warning and ename for its
			// error.
			var dets = Monitor(pool, Bus.NewDir(), "<rule name='door' type='error' level='true' message='Door open'/>"
				+ "<rule type='state' wname='hot' ename='fire' wmessage='Hot' emessage='Fire'/>").detectors.ToArray();

			door.Set(true);
			Assert.Equal(State.error, dets[0].GetState());
			door.Set(false);
			Assert.Equal(State.ok, dets[0].GetState());

			hot.Set(true);
			Assert.Equal(new object[] { State.warn, System.Drawing.Color.Yellow, "Hot" },
				new object[] { dets[1].GetState(), dets[1].GetColor(), dets[1].GetMessage() });
			// Fire is set while hot is still true, and the error state, colour and message win.
			fire.Set(true);
			Assert.Equal(new object[] { State.error, System.Drawing.Color.Red, "Fire" },
				new object[] { dets[1].GetState(), dets[1].GetColor(), dets[1].GetMessage() });
		}

		[Fact]
		public void BoolTimeRuleTripsOnlyAfterTheConditionHeldAndSignalsRecovery()
		{
			var pump = new BoolProp("pump", false);
			var pool = NewPool();
			Source(pool, pump);
			// The rule trips only after pump has been true for 0.2 s.
			var det = Monitor(pool, Bus.NewDir(), "<rule name='pump' type='error' level='true' time='00:00:00.2' message='Pump runs too long'/>").detectors.Single();
			var signals = new List<State>();
			det.OnSignal += d => signals.Add(d.GetState());

			// A wait with pump false shows that no signal fires while the condition is off.
			Thread.Sleep(400);
			Assert.Empty(signals);
			pump.Set(true);
			// Right after the change the 0.2 s hold has not passed yet.
			Assert.NotEqual(State.error, det.GetState());
			Thread.Sleep(400);
			Assert.Equal(State.error, det.GetState());
			pump.Set(false);
			// Only the last two signals are checked, error then ok on recovery, since earlier
			// signals may come before them.
			Assert.Equal(new[] { State.error, State.ok }, signals.Skip(signals.Count - 2).ToArray());
		}
	}
}
