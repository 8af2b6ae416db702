/*
 * Checks that device services built from XML config sections work end to end on a ProtoBus pool
 * with fake hardware. Values set over the bus must reach the fake registers or boards, values
 * written to the fakes must come back as published properties, and numbered bus queries to the
 * GSM, spectrum and pen services must give the expected replies. Each test makes its own bus,
 * pool, services and data directory, and starts the pool before talking to the services. Services
 * are built through WelravikServer's factory via Create, or directly via NewPlc for the PLC, so a
 * fresh FakeIO sits behind every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SOLRENEX.Hardware.Common;
using SOLRENEX.Hardware.PLC.Fake;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Welravik.Server;
using SOLRENEX.Welravik.Server.Services.Gsm;
using SOLRENEX.Welravik.Server.Services.LightCalibration;
using SOLRENEX.Welravik.Server.Services.PLC;
using Xunit;
using Byte7Command = SOLRENEX.Hardware.Byte7.Command;

namespace Welravik.Tests
{
	public class DeviceServiceTests
	{
		/// <summary>The service of a config section, made by WelravikServer's factory</summary>
		static Service Create(PoolService pool, string section, string path)
		{
			// The section is wrapped in a device element only so it parses with one root; its
			// first child is the service element handed to the factory.
			var xservice = XElement.Parse("<device name='test'>" + section + "</device>").Elements().First();
			// The cast throws if the factory returns something that is not a Service.
			return (Service)WelravikServer.CreateService(pool, xservice, path);
		}

		/// <summary>
		/// Shared PLC variables: words at registers 11 and 12, rh as register 12 divided by 10,
		/// bits 0 and 1 of register 30, and two lights over 0..1000 at registers 20 and 21, light2
		/// declared as a calibrated light.
		/// </summary>
		const string PlcVariables = @"
			<plcint name='t_set' addr='11' mode='rw'/>
			<plcint name='rh_actual' addr='12' mode='r'/>
			<plcdouble name='rh' var='rh_actual' divide='10'/>
			<plcbool name='standby' addr='30.0' mode='rw'/>
			<plcbool name='door' addr='30.1' mode='r'/>
			<light name='light1' addr='20' min='0' max='1000' mode='rw'/>
			<cal-light name='light2' addr='21' min='0' max='1000' mode='rw'/>";

		/// <summary>The PLC service of a plc section on the fake PLC (PlcCreator's one PLC is shared by every server, so each test makes its own)</summary>
		static PlcService NewPlc(PoolService pool, string variables = PlcVariables)
		{
			// The fake attribute names FakePLC, so the service runs on a FakeIO held in its plc
			// field, which the tests cast and then read or write register by register.
			var xservice = XElement.Parse("<device name='test'><service name='plc' classid='SOLRENEX.Welravik.Server.Services.PLC.PlcCreator' " +
				"fake='SOLRENEX.Welravik.Server.Services.PLC.Fake.FakePLC'><variables>" + variables + "</variables></service></device>").Elements().First();
			// Built directly with a fresh data directory, not through WelravikServer's factory.
			return new PlcService(pool, new PlcConfig(xservice), Bus.NewDir());
		}

		[Fact]
		public void PlcVariablesSetOverTheBusReachTheFakeAndItsValuesArePublished()
		{
			// ProtoBus supplies the pool every service joins, plus the Set, Query and Published
			// calls the tests use to talk to the services.
			var bus = new ProtoBus();
			var pool = bus.Pool;
			var plc = NewPlc(pool);
			var fake = (FakeIO)plc.plc;
			pool.Start();

			// Plain variables write straight through: t_set 250 lands in register 11, and standby
			// true sets bit 0 of register 30.
			Assert.Equal(ErrorCode.OK, bus.Set(plc, "t_set", 250).Error);
			Assert.Equal(250, fake[11]);
			Assert.Equal(ErrorCode.OK, bus.Set(plc, "standby", true).Error);
			Assert.True(fake[30, 0]);
			// A light takes a percent of its min..max range: 50.0 of 0..1000 gives 500 in register
			// 20.
			Assert.Equal(ErrorCode.OK, bus.Set(plc, "light1", 50.0).Error);
			Assert.Equal(500, fake[20]);

			// Reads are published asynchronously, so the test waits: register 12 at 555 appears
			// raw as rh_actual and divided by 10 as rh = 55.5.
			fake[12] = 555;
			Bus.WaitUntil(() => 55.5.Equals(bus.Published("rh")));
			Assert.Equal(555, bus.Published("rh_actual"));
			// Register 20 at 250 of 1000 is published as light1percent = 25.0.
			fake[20] = 250;
			Bus.WaitUntil(() => 25.0.Equals(bus.Published("light1percent")));
			pool.Stop();
		}

		[Fact]
		public void PlcRefusesToWriteReadOnlyVariables()
		{
			var bus = new ProtoBus();
			var pool = bus.Pool;
			// The extra block array adds writable registers from 40; Set(2, 7) is one past its
			// last index and must throw without touching register 42.
			var plc = NewPlc(pool, PlcVariables + "<plcarray name='block' addr='40:2' mode='rw'/>");
			pool.Start();

			// an index past the block writes no register after it
			Assert.ThrowsAny<Exception>(() => ((SOLRENEX.Welravik.Server.Services.PLC.Properties.PlcArray)pool.GetProperty("plc.block")).Set(2, 7));
			Assert.Equal(0, ((FakeIO)plc.plc)[42]);
			// Door is read-only and rh is derived, so both are refused as invalid names for
			// writing, and their bit and register stay at zero.
			Assert.Equal(ErrorCode.INVALID_PROPERTY_NAME, bus.Set(plc, "door", true).Error);
			Assert.Equal(ErrorCode.INVALID_PROPERTY_NAME, bus.Set(plc, "rh", 1.0).Error);
			Assert.False(((FakeIO)plc.plc)[30, 1]);
			Assert.Equal(0, ((FakeIO)plc.plc)[12]);
			pool.Stop();
		}

		[Fact]
		public void CalibratedLightOfTheChamberIsListedAndItsCalibrationApplied()
		{
			var bus = new ProtoBus();
			var pool = bus.Pool;
			var plc = NewPlc(pool);
			// Both services share this directory, which also receives the calibration file.
			var path = Bus.NewDir();
			// With run false, the welravik service lists light1 and light2 (aliased lamp2) from
			// the plc source.
			Create(pool, "<service name='welravik' type='welravik'><settings><run>false</run></settings><variables><from source='plc'>" +
				"<var name='light1'/><var name='light2' alias='lamp2'/></from></variables></service>", path);
			var service = (LightCalibrationService)Create(pool, "<service name='lightcalibration' classid='SOLRENEX.Welravik.Server.Services.LightCalibration.LightCalibrationService'/>", path);
			pool.Start();

			// Only light2, declared as cal-light, is taken up as a calibrated light; light1 is a
			// plain light.
			Assert.True(service.Ready.Value);
			var light = Assert.Single(service.Lights);
			Assert.Equal("light2", ((Property)light).Name);
			// Five points map 0, 25, 50, 75, 100 to 0, 10, 30, 60, 100; the calibration is saved
			// to light2.cal and loaded back from it before use.
			var calibration = new LightCalibration(1000, 0);
			calibration.SetData(new CalibrationData(new List<double> { 0, 25, 50, 75, 100 }, new List<double> { 0, 10, 30, 60, 100 }));
			var file = System.IO.Path.Combine(path, "light2.cal");
			calibration.Save(file);
			light.SetCalibration(new LightCalibration(file));

			// With the calibration set, 50 % writes 675 to register 21 instead of the linear 500.
			Assert.Equal(ErrorCode.OK, bus.Set(plc, "light2", 50.0).Error);
			Assert.Equal(675, ((FakeIO)plc.plc)[21]);
			pool.Stop();
		}

		[Fact]
		public void SmsGoesToTheFakeModemAndThePhoneListIsKept()
		{
			// The fake attribute puts a GsmFakeTransport behind the service instead of COM1; the
			// same section builds a second service on the same path at the end.
			const string section = "<service name='gsm' classid='SOLRENEX.Welravik.Server.Services.Gsm.GsmService' port='COM1' fake='SOLRENEX.Hardware.Gsm.Fake.GsmFakeTransport'/>";
			var path = Bus.NewDir();
			var bus = new ProtoBus();
			var pool = bus.Pool;
			var gsm = (GsmService)Create(pool, section, path);
			int changes = 0;
			// Counts the change events raised while the phone list is edited.
			gsm.OnPhonesChange += (sender, e) => changes++;
			pool.Start();

			// Commands go as queries by number to the service's ID on channel 0, with their
			// arguments as the payload.
			Assert.Equal(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 407)).Error);
			Assert.Equal(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 402, "123456789", "alarm", "door open")).Error);
			// the fake modem takes 9 digits only: its refusal comes back
			Assert.Equal(ErrorCode.UNKNOWN, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 402, "+420 123 456 789", "alarm", "door open")).Error);

			Assert.Equal(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 403, "123456789", "alice")).Error);
			Assert.Equal(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 403, "987654321", "bob")).Error);
			Assert.Equal(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 404, "987654321")).Error);
			// a number already in the list is refused
			Assert.Equal(ErrorCode.UNKNOWN, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 403, "123456789", "carol")).Error);
			// Three changes: the two accepted 403 queries and the 404; the refused duplicate
			// raises none, and 405 then lists only 123456789.
			Assert.Equal(3, changes);
			Assert.Equal(new object[] { "123456789" }, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 405)).Payload);
			Assert.Equal(ErrorCode.OK, bus.Query(MessageBuilder.CreateQuery(gsm.ID, 0, 406, "alarm", "to all")).Error);
			pool.Stop();

			// A new service on a fresh bus, reading the same path, finds the kept list with only
			// the number left after the removal.
			Assert.Equal(new[] { "123456789" }, ((GsmService)Create(new ProtoBus().Pool, section, path)).GetNumbers());
		}

		[Fact]
		public void SpectrumIsTakenEveryPeriodAndOnDemand()
		{
			var bus = new ProtoBus();
			var pool = bus.Pool;
			// The service takes a spectrum from the fake SpectraPen detector every 0.2 s, as set
			// by the period element.
			var spectrum = Create(pool, @"
				<service name='spectrum' classid='SOLRENEX.Welravik.Server.Services.Spectrometer.SpectrumService' fake='SOLRENEX.Hardware.Pen.SpectraPen.Fake.SpectraPenFakeDetector'>
					<port>ANY</port><period>00:00:00.2</period><take>RC2</take><setitime>RC4</setitime><getitime>RC3</getitime><getconst>RC5</getconst>
				</service>", Bus.NewDir());
			pool.Start();

			// Waits for the first periodic take; data is published as JSON whose Data array holds
			// 256 points.
			Bus.WaitUntil(() => bus.Published("data") != null);
			Assert.Equal(true, bus.Published("hwpresent"));
			Assert.Equal(256, JObject.Parse((string)bus.Published("data"))["Data"].Count());

			// Query 700 with "data" returns the spectrum JSON as the second payload item; the last
			// of its 256 points sits at wavelength 255.0.
			var reply = bus.Query(MessageBuilder.CreateQuery(spectrum.ID, 0, 700, "data"));
			Assert.Equal(ErrorCode.OK, reply.Error);
			Assert.Equal(256, JObject.Parse((string)reply.Payload[1])["Data"].Count());
			Assert.Equal(255.0, SOLRENEX.Welravik.Common.Spectrum.Deserialize((string)reply.Payload[1]).Last.WaveLength);
			pool.Stop();
			// Stopping the pool also stops the service.
			Assert.Equal(ModuleState.STOPPED, spectrum.State);
		}

		[Fact]
		public void FluorPenFtIsMeasuredOnItsPeriod()
		{
			var bus = new ProtoBus();
			var pool = bus.Pool;
			// Auto_Run true with Ft_Period 1 makes the service measure Ft on the fake FluorPen
			// without any query from the test.
			Create(pool, @"
				<service name='fluorpen' type='fluorpen2' fake='SOLRENEX.Hardware.Pen.FluorPen.Fake.FluorPenFakeDetector'>
					<Auto_Run>true</Auto_Run><Ft_Period>1</Ft_Period><Measuring_Intensity>10</Measuring_Intensity>
					<Qy_Period>3600</Qy_Period><Saturation_Intensity>50</Saturation_Intensity>
				</service>", Bus.NewDir());
			pool.Start();

			// Waits for the first Ft, which must fall in 0..2000, along with its date and a ready
			// flag of true.
			Bus.WaitUntil(() => bus.Published("Ft") != null);
			Assert.InRange((int)bus.Published("Ft"), 0, 2000);
			Assert.NotNull(bus.Published("Ftdate"));
			Assert.Equal(true, bus.Published("ready"));
			pool.Stop();
		}

		[Fact]
		public void FluorPenOfThePlcPublishesFtWhenThePlcFlagsANewOne()
		{
			var bus = new ProtoBus();
			var pool = bus.Pool;
			// Pen registers on the fake PLC: state and command words, the two intensities the
			// service writes, the Ft and Qy results, and their new-value flags as bits 0 and 1 of
			// register 66.
			var fake = (FakeIO)NewPlc(pool, @"
				<plcint name='Pen_State' addr='60' mode='r'/><plcint name='Pen_Cmd' addr='61' mode='rw'/>
				<plcint name='Set_Measuring_Intensity' addr='62' mode='rw'/><plcint name='Set_Saturation_Intensity' addr='63' mode='rw'/>
				<plcint name='Ft_Actual' addr='64' mode='r'/><plcint name='Qy_Actual' addr='65' mode='r'/>
				<plcbool name='Ft_New' addr='66.0' mode='rw'/><plcbool name='Qy_New' addr='66.1' mode='rw'/>").plc;
			// The pen section names no port or fake; the test drives this service only through the
			// PLC registers above.
			Create(pool, @"
				<service name='pen' classid='SOLRENEX.Welravik.Server.Services.Pen.PenService'>
					<Auto_Run>false</Auto_Run><Ft_Period>600</Ft_Period><Measuring_Intensity>20</Measuring_Intensity>
					<Qy_Period>3600</Qy_Period><Saturation_Intensity>60</Saturation_Intensity>
				</service>", Bus.NewDir());
			pool.Start();
			// On start, the service writes Measuring_Intensity 20 into register 62.
			Assert.Equal(20, fake[62]);

			// Acting as the pen: state 3, Ft 1234 and the Ft_New bit; the service must publish Ft
			// = 1234, clear the bit back to false, and publish busy as true.
			fake[60] = 3;
			fake[64] = 1234;
			fake[66, 0] = true;
			Bus.WaitUntil(() => 1234.Equals(bus.Published("Ft")));
			Assert.False(fake[66, 0]);
			Assert.Equal(true, bus.Published("busy"));
			// not stopped: PenService.Stop saves its settings to App.DataPath/fluorpen.config, which every pen service reads
		}

		[Fact]
		public void Byte7LightAndSetterSetOverTheBusReachTheFakeBoards()
		{
			var bus = new ProtoBus();
			var pool = bus.Pool;
			// The fan setter and the temperature probe share board 2 and opcode 0A, both dividing
			// by 10, so the probe reads back what the setter writes.
			var byte7 = Create(pool, @"
				<service name='byte7' type='byte7' fake='SOLRENEX.Hardware.Byte7.Byte7FakeTransport'>
					<port>COM2</port><address>1</address><baudrate>28800</baudrate>
					<variables>
						<var type='light' name='led1' address='1' channel='0' caption='LED 1'/>
						<var type='probe' name='temperature' address='2' opcode='0A' period='00:00:05' divide='10' caption='T'/>
						<var type='setter' name='fan' address='2' opcode='0A' period='00:00:05' divide='10' caption='Fan'/>
					</variables>
				</service>", Bus.NewDir());
			pool.Start();

			// Set is retried until it returns OK, since the boards may not answer yet; fan 23 then
			// comes back through the probe as 23.0.
			Bus.WaitUntil(() => bus.Set(byte7, "fan", 23).Error == ErrorCode.OK);
			Bus.WaitUntil(() => 23.0.Equals(bus.Published("temperature")));

			Assert.Equal(ErrorCode.OK, bus.Set(byte7, "led1", 50.0).Error);
			// The service's private channel field is read by reflection, so a second Light on
			// board 1, channel 0 can read back what led1 wrote.
			var device = (IChannel<Byte7Command>)byte7.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(byte7);
			var readBack = new SOLRENEX.Hardware.Byte7.Light(device, 1, 0, "led1", "LED 1", 0, 1022, 10.0);
			readBack.ReadValue();
			Assert.True(readBack.State.Value);
			// The 50 % comes back equal after rounding to whole numbers.
			Assert.Equal(50.0, readBack.Percent.Value, 0);
			pool.Stop();
		}
	}
}
