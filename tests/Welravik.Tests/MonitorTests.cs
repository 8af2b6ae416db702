using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Welravik.Server.Services.Monitor;
using Xunit;
using State = SOLRENEX.Welravik.Server.Services.Monitor.Detector.DetectorState;

namespace Welravik.Tests
{
	public class MonitorTests
	{
		public static string NewDir()
		{
			var root = Environment.GetEnvironmentVariable("WELRAVIK_DATA") ?? Path.GetTempPath();
			return Directory.CreateDirectory(Path.Combine(root, "monitor-" + Guid.NewGuid().ToString("N"))).FullName;
		}

		public static PoolService NewPool()
		{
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
			var cfg = XElement.Parse("<device name='chamber' port='0'><service name='monitor'><info>Chamber 1</info>"
				+ "<rules><from source='plc'>" + rules + "</from></rules></service></device>").Element("service");
			return new MonitorService(pool, new MonitorConfig(cfg), dir);
		}

		[Fact]
		public void RuleFlagsSurviveRestartThroughRuleXml()
		{
			var dir = NewDir();
			const string rule = "<rule name='temp' type='error' max='30' message='Too hot'/>";
			var pool = NewPool();
			Source(pool, new IntProp("temp", 20));
			Monitor(pool, dir, rule).detectors.Single().Email = true;

			var again = NewPool();
			Source(again, new IntProp("temp", 20));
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
			var det = Monitor(pool, NewDir(), "<rule name='temp' type='warn' min='10' max='30' message='Temperature out of range'/>").detectors.Single();
			var signals = new List<State>();
			det.OnSignal += d => signals.Add(d.GetState());

			foreach (var value in new[] { 25, 31, 32, 20, 9 })
				temp.Set(value);

			Assert.Equal(new[] { State.ok, State.warn, State.ok, State.warn }, signals.ToArray());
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
			var dets = Monitor(pool, NewDir(), "<rule name='door' type='error' level='true' message='Door open'/>"
				+ "<rule type='state' wname='hot' ename='fire' wmessage='Hot' emessage='Fire'/>").detectors.ToArray();

			door.Set(true);
			Assert.Equal(State.error, dets[0].GetState());
			door.Set(false);
			Assert.Equal(State.ok, dets[0].GetState());

			hot.Set(true);
			Assert.Equal(new object[] { State.warn, System.Drawing.Color.Yellow, "Hot" },
				new object[] { dets[1].GetState(), dets[1].GetColor(), dets[1].GetMessage() });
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
			var det = Monitor(pool, NewDir(), "<rule name='pump' type='error' level='true' time='00:00:00.2' message='Pump runs too long'/>").detectors.Single();
			var signals = new List<State>();
			det.OnSignal += d => signals.Add(d.GetState());

			Thread.Sleep(400);
			Assert.Empty(signals);
			pump.Set(true);
			Assert.NotEqual(State.error, det.GetState());
			Thread.Sleep(400);
			Assert.Equal(State.error, det.GetState());
			pump.Set(false);
			Assert.Equal(new[] { State.error, State.ok }, signals.Skip(signals.Count - 2).ToArray());
		}
	}
}
