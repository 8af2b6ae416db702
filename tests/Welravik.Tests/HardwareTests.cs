/*
 * Drives each hardware channel or device against its fake detector or transport, without the
 * service layer. Covered are the FluorPen and SpectraPen measurements, the GSM modem, the Byte7
 * light and probe boards, FMTP instruments and their command sets, the Fluorcam frame, the fake
 * PLC memory and the calibrated light. Most tests start a channel, wait up to Wait for Running or
 * Ready, query it, and stop it through Stop, which also waits for Stopped. Two helper classes
 * create edge cases: a pen that stops itself while being pinged, and a detector that holds Find so
 * a Byte7 device can be stopped and restarted mid-detection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SOLRENEX.Fluorcam.Common;
using SOLRENEX.Fmtp;
using SOLRENEX.Hardware.Byte7;
using SOLRENEX.Hardware.Common;
using SOLRENEX.Hardware.Fmtp;
using SOLRENEX.Hardware.Fmtp.Fake;
using SOLRENEX.Hardware.Gsm;
using SOLRENEX.Hardware.Gsm.Fake;
using SOLRENEX.Hardware.Pen.FluorPen;
using SOLRENEX.Hardware.Pen.FluorPen.Fake;
using SOLRENEX.Hardware.Pen.SpectraPen;
using SOLRENEX.Hardware.Pen.SpectraPen.Fake;
using SOLRENEX.Hardware.PLC;
using SOLRENEX.Hardware.PLC.Fake;
using SOLRENEX.Hardware.SimplePacket.Fluorcam;
using SOLRENEX.Hardware.SimplePacket.Fluorcam.Fake;
using SOLRENEX.ServiceModel;
using Xunit;
using Byte7Command = SOLRENEX.Hardware.Byte7.Command;
using FmtpCommand = SOLRENEX.Hardware.Fmtp.Command;

namespace Welravik.Tests
{
	public class HardwareTests
	{
		/// <summary>
		/// The time limit for the state and event waits below.
		/// </summary>
		static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

		static void Stop(IModule channel)
		{
			channel.Stop();
			// Stop only asks the module to stop; the wait ensures the next start or assertion sees
			// it Stopped.
			channel.WaitForState(ModuleState.Stopped, Wait);
		}

		/// <summary>A pen that stops answering just as it is stopped</summary>
		class UnpluggedPen : FluorPenChannel
		{
			public UnpluggedPen(SOLRENEX.Hardware.Pen.PenDetector detector) : base(detector) { }
			/// <summary>
			/// Stops the channel from inside its own ping and then fails the ping, so the test can
			/// check the channel ends Stopped instead of staying up.
			/// </summary>
			protected override void PingDevice() { Stop(); throw new TimeoutException("no answer"); }
		}

		/// <summary>Holds each Find until the gate opens, and keeps the channels it gave</summary>
		class GatedDetector : IDetector<Byte7Command>
		{
			public readonly ManualResetEvent Gate = new ManualResetEvent(false);
			/// <summary>
			/// Released on each entry into Find; its maximum of 2 covers the test's two Starts, and
			/// a third Release would throw SemaphoreFullException.
			/// </summary>
			public readonly Semaphore Entered = new Semaphore(0, 2);
			/// <summary>
			/// Locked on every access, because Find can run on a different thread from the test
			/// reading the list.
			/// </summary>
			public readonly List<IChannel<Byte7Command>> Found = new List<IChannel<Byte7Command>>();

			public IChannel<Byte7Command> Find()
			{
				Entered.Release();
				// Every Find blocks here until the test sets Gate, then returns a fresh fake Byte7
				// channel.
				Gate.WaitOne();
				var channel = new Byte7FakeDetector(1).Find();
				lock (Found) Found.Add(channel);
				return channel;
			}
		}

		[Fact]
		public void FluorPenMeasuresFtAndQyThroughItsChannelOnTheFake()
		{
			var channel = new FluorPenChannel(new FluorPenFakeDetector(Bus.NewDir()));
			Stop(channel);
			channel.Start();
			channel.WaitForState(ModuleState.Running, Wait);

			// Answers are object arrays; item 0 is not checked, and the value checks start at item
			// 1.
			var ft = channel.Query(new CommandFt()).Answer;
			Assert.InRange((int)ft[1], 1500, 2500);
			Assert.InRange((int)ft[2], 500, 1500);

			var qy = channel.Query(new CommandQy()).Answer;
			Assert.InRange((int)qy[1], 1500, 2500);
			Assert.Equal(4000, (int)qy[3]);
			Assert.Equal(1000, (int)qy[4]);
			Assert.True(channel.MC() < channel.MS());
			// Version is waited for, not read once, since it may be set after Running.
			Bus.WaitUntil(() => channel.Version == "2.2.1.1");
			Stop(channel);

			// The unplugged pen must reach Stopped by itself, with no Stop call from the test.
			var unplugged = new UnpluggedPen(new FluorPenFakeDetector(Bus.NewDir()));
			unplugged.Start();
			unplugged.WaitForState(ModuleState.Stopped, Wait);
		}

		[Fact]
		public void SpectraPenTakesSpectrumAndConstantsThroughItsChannelOnTheFake()
		{
			var channel = new SpectraPenChannel(new SpectraPenFakeDetector(Bus.NewDir()));
			channel.Start();
			channel.WaitForState(ModuleState.Running, Wait);

			// SPC sends a command by its tag: RC2 answers with a one-item uint array of 100 and a
			// 256-point float spectrum, and RC5 answers with six doubles.
			var spectrum = channel.SPC("RC2", null);
			Assert.Equal(new uint[] { 100 }, (uint[])spectrum[0]);
			Assert.Equal(256, ((float[])spectrum[1]).Length);
			Assert.Equal(new double[] { 0, 1, 0, 0, 0, 0 }, (double[])channel.SPC("RC5", null)[0]);
			Stop(channel);
		}

		[Fact]
		public void GsmChannelSendsSmsAndTestsPresenceOnTheFakeModem()
		{
			// The fake transport answers as a modem; presence must test true, and sending must not
			// throw.
			var gsm = new GsmChannel(new GsmFakeTransport());
			gsm.Start();
			Assert.True(gsm.TestPresent());
			gsm.SendSMS("123456789", "alarm", "temperature high");
			gsm.Stop();
		}

		[Fact]
		public void Byte7LightIsSetAndReadBackAndProbesReadOnTheFakeBoards()
		{
			var device = new Byte7Device(new Byte7FakeDetector(1));
			device.Start();
			// Byte7Device reports Ready, not Running, once its boards are found.
			device.WaitForState(ModuleState.Ready, Wait);

			// Board 1, channel 0, over 0..1022; the last argument 10.0 is the level StartSafeMode
			// sets, as the check near the end shows.
			var light = new SOLRENEX.Hardware.Byte7.Light(device, 1, 0, "light1", "Light 1", 0, 1022, 10.0);
			light.Set(50.0);
			// A second Light on the same board and channel reads what the first one wrote.
			var readBack = new SOLRENEX.Hardware.Byte7.Light(device, 1, 0, "light1", "Light 1", 0, 1022, 10.0);
			readBack.ReadValue();
			Assert.True(readBack.State.Value);
			Assert.Equal(50.0, readBack.Percent.Value);

			// the board answers 0x3FF once, then the light is set again
			device.Send(new Byte7Command(AddressType.ONE, 1, ChannelNumber.Light(0), 0, 0x3FF, false));
			readBack.ReadValue();
			Assert.True(readBack.Fail.Value);
			light.Set(40.0);
			readBack.ReadValue();
			Assert.False(readBack.Fail.Value);

			// a setter writes the register as Byte7Setter does, a probe reads it
			device.Send(new Byte7Command(AddressType.Plc, 2, 0x21, 235, false));
			var probe = new Sensor10b(device, 2, 0x21, 10f, 1, "t", "T");
			probe.ReadValue();
			Assert.Equal(23.5, probe.Value);
			Assert.False(probe.Fail.Value);

			// Safe mode puts the light at 10 %, compared to one decimal place.
			light.StartSafeMode();
			readBack.ReadValue();
			Assert.Equal(10.0, readBack.Percent.Value, 1);
			device.Stop();

			// stopped and started again while the first detection is still in Find: only one channel stays open
			var gated = new GatedDetector();
			device = new Byte7Device(gated);
			device.Start();
			Assert.True(gated.Entered.WaitOne(Wait));
			device.Stop();
			device.Start();
			gated.Gate.Set();
			device.WaitForState(ModuleState.Ready, Wait);
			// Both Finds yield a channel, and the one belonging to the stopped start must be
			// closed, so exactly one of the two is Stopped.
			Bus.WaitUntil(() => { lock (gated.Found) return gated.Found.Count == 2 && gated.Found.Count(c => c.State == ModuleState.Stopped) == 1; });
			device.Stop();
		}

		[Fact]
		public void FmtpInstrumentIsFoundAndQueriedThroughFmtpChannelOnItsFake()
		{
			// The fake plays a PeristalticPump; Running is caught through OnState with an event.
			var channel = new FmtpChannel(new FmtpFakeDetector("PeristalticPump"));
			var running = new ManualResetEvent(false);
			channel.OnState += (m, s) => { if (s == ModuleState.Running) running.Set(); };
			channel.Start();
			Assert.True(running.WaitOne(Wait));

			Assert.Equal("PeristalticPump", channel.Info.Type);
			Assert.Equal("1.2", channel.Info.FwVersion);
			Assert.Equal(1u, channel.Info.ID);
			// A SET_STATE reply carries CommandID 100, and GET_ALL returns five values. A speed of
			// 2f is refused, with ERR_BAD_PARAM as the reply's CommandID.
			Assert.Equal(100, channel.Query(new FmtpCommand((short)PPumpCommandSet.SET_STATE, true)).CommandID);
			var all = channel.Query(new FmtpCommand((short)PPumpCommandSet.GET_ALL)).Data;
			Assert.Equal(new object[] { (sbyte)0, true, 10f, 1f, 10f }, all);
			Assert.Equal((short)PPumpCommandSet.ERR_BAD_PARAM, channel.Query(new FmtpCommand((short)PPumpCommandSet.SET_SPEED, 2f)).CommandID);
			Stop(channel);

			var cultivator = new FmtpChannel(new FmtpFakeDetector("MultiCultivator"));
			cultivator.Start();
			cultivator.WaitForState(ModuleState.Running, Wait);
			// The time written as a uint must come back unchanged.
			cultivator.Query(new FmtpCommand((short)MCCommandSet.SET_SECONDFROM2012, 400000000u));
			Assert.Equal(400000000u, (uint)cultivator.Query(new FmtpCommand((short)MCCommandSet.GET_SECONDFROM2012)).Data[0]);
			Stop(cultivator);
		}

		[Fact]
		public void FmtpCommandSetsLoadForEveryFakeDevice()
		{
			// A fake transport must build for each name; afterwards, TurbidoStat's set defines
			// 1011 as SetValveMask.
			foreach (var name in new[] { "common/core", "base", "MultiCultivator", "MultiCultivator-OD", "PeristalticPump", "TurbidoStat", "GasMixer", "AutomaticScanner", "MultiSensor" })
				new FmtpFakeTransport(name);
			Assert.Equal("SetValveMask", CommandDefSet.GetCommandDefSet("TurbidoStat").GetDefinition(1011).Name);
		}

		[Fact]
		public void FluorcamFakeServesAFrame()
		{
			var dir = Bus.NewDir();
			var picture = new FrameData(4, 2, 12, 2);
			for (int i = 0; i < 8; i++) picture.Pixels[i] = (ushort)(100 * i);
			// The fake camera serves the frame saved as picture.dumm in the directory it is given.
			using (var file = File.Create(Path.Combine(dir, "picture.dumm"))) picture.SaveTo(file);

			var camera = new FluorcamDevice(new SimplePacketFakeDetector(dir));
			camera.Start();
			camera.WaitForState(ModuleState.Running, Wait);
			// RM waits up to 2 s for a frame, which must match all eight pixels 0, 100, ..., 700.
			var frame = camera.RM(TimeSpan.FromSeconds(2));
			Assert.Equal(4, frame.Width);
			Assert.Equal(2, frame.Height);
			Assert.Equal(picture.Pixels, frame.Pixels);
			Stop(camera);
		}

		[Fact]
		public void FakeIOWordsAndBitsReadThroughPlcMemAndCache()
		{
			var io = new FakeIO();
			// Setting bit 3, then setting and clearing bit 0, leaves register 11 at 8 (binary
			// 1000).
			io[10] = 0x1234;
			io[11, 3] = true;
			io[11, 0] = true;
			io[11, 0] = false;
			Assert.Equal(8, io[11]);
			Assert.True(io.ReadBit(11, 3, (int)DataType.WORD));

			// A PlcMem window of two words from register 10, and a PlcCache over the same FakeIO,
			// must read the same words and bits.
			var mem = new PlcMem(10, 2, io);
			Assert.Equal(0x1234, mem[10]);
			Assert.Equal(8, mem[11]);
			var cache = new PlcCache(io, 4);
			Assert.Equal(0x1234, cache.ReadUInt16(10, (int)DataType.WORD));
			Assert.True(cache.ReadBit(11, 3, (int)DataType.WORD));
		}

		[Fact]
		public void CalibratedLightMapsPercentThroughItsCalibration()
		{
			// The light writes into a plain Prop register over 0..1000, so 50 % is 500 without
			// calibration.
			var register = new Prop<int>("light", 0);
			var light = new CalibratedLight("Light", register, 0, 1000, 10);
			Assert.IsAssignableFrom<ICalibratedLight>(light);
			light.Set(50.0);
			Assert.Equal(500, register.Value);

			// The same five points as the chamber test in DeviceServiceTests; once loaded, 50 %
			// writes 675 instead of 500.
			var calibration = new LightCalibration(1000, 0);
			calibration.SetData(new CalibrationData(new List<double> { 0, 25, 50, 75, 100 }, new List<double> { 0, 10, 30, 60, 100 }));
			var file = Path.Combine(Bus.NewDir(), "light.cal");
			calibration.Save(file);
			light.SetCalibration(new LightCalibration(file));
			light.Set(0.0);
			light.Set(50.0);
			Assert.Equal(675, register.Value);

			// Reading goes back through the calibration: 0 turns State off, and 675 reads as 50 %
			// after rounding.
			register.Set(0);
			Assert.False(light.State.Value);
			register.Set(675);
			Assert.Equal(50.0, light.Percent.Value, 0);

			// points that give no fit read as a calibration that could not be loaded
			var flat = Path.Combine(Bus.NewDir(), "flat.cal");
			File.WriteAllText(flat, "Calibration data\n0\n1000\n{\"X\":[50,50],\"Y\":[20,20]}");
			Assert.Null(new LightCalibration(flat).GetData());
		}
	}
}
