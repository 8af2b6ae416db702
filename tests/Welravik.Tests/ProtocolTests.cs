/*
 * Tests for the phase program, its file format, and the Fyto service that drives a pool property.
 * ProtoBus stands in for the bus of a PoolService: the pool's outgoing messages collect in Sent.
 * Query hands a client message to the pool through OnMessage, then picks the reply with the same
 * SeqID and command out of Sent. Chamber links a "plc" service holding TempTarget to a FytoService
 * whose variable alias 'temp' maps onto it, and records every value written to TempTarget. The
 * tests compare these setpoints with the phases of a protocol.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Welravik.Protocol;
using SOLRENEX.Welravik.Server.Services.Fyto;
using Xunit;

namespace Welravik.Tests
{
	/// <summary>The bus side of a PoolService: keeps what the pool sends, hands client messages to the pool</summary>
	public class ProtoBus : IChannel<Message>
	{
		/// <summary>
		/// Every access below takes the lock on Sent, since the pool adds to it while tests read
		/// it.
		/// </summary>
		public readonly List<Message> Sent = new List<Message>();
		public readonly PoolService Pool;
		public event MessageHandler<Message> OnMessage;
		/// <summary>
		/// The pool never gets state changes from this bus: adding and removing handlers does
		/// nothing.
		/// </summary>
		public event ModuleStatehandler OnState { add { } remove { } }
		public string Name { get { return "bus"; } }
		public ModuleState State { get { return ModuleState.READY; } }
		public ITransport Transport { get { return null; } }

		/// <summary>
		/// The pool is built over this bus, so its Send lands in Sent and its handler is attached
		/// to OnMessage.
		/// </summary>
		public ProtoBus() { Pool = new PoolService(this); }

		public void Start() { }
		public void Stop() { }
		public void Send(Message message) { lock (Sent) Sent.Add(message); }
		public Message Query(Message message) { return Query(message, TimeSpan.Zero); }
		public Message Query(Message message, TimeSpan timeout)
		{
			// The timeout is ignored and the call is synchronous. The reply must already be in
			// Sent when the handler returns, else Last throws.
			OnMessage(message);
			lock (Sent) return Sent.Last(m => m.SeqID == message.SeqID && m.Command == message.Command);
		}

		/// <summary>Sends a client query to a service of the pool and returns its reply</summary>
		public Message Ask(Service service, int command, params object[] args)
		{
			// The query goes to the service's ID with 0 as the second ID.
			return Query(MessageBuilder.CreateQuery(service.ID, 0, command, args));
		}

		/// <summary>Sets a property of a service of the pool, as a client does</summary>
		public Message Set(IService service, string name, object value)
		{
			return Query(MessageBuilder.CreateQuery(service.ID, 0, 3, name, value));
		}

		/// <summary>The last value the pool published for the property</summary>
		public object Published(string name)
		{
			// Scans from the end for a message of command 7 whose payload has exactly two items,
			// the first equal to name. It returns null when none matches.
			lock (Sent)
				return Sent.LastOrDefault(m => m.Command == 7 && m.Payload.Length == 2 && (string)m.Payload[0] == name)?.Payload[1];
		}

		/// <summary>The config element of the first service in a configure.xml text</summary>
		public static XElement ServiceXml(string device)
		{
			// The text is wrapped in a configuration root so a bare device element parses like
			// configure.xml.
			return XDocument.Parse("<configuration>" + device + "</configuration>").Root.Element("device").Element("service");
		}
	}

	public class ProtocolTests
	{
		/// <summary>
		/// Binds to the protocol variable "temp" and keeps each value set on it, in order.
		/// </summary>
		class Recorder : IPhaseVar
		{
			public readonly List<object> Values = new List<object>();
			public void Set(object value) { Values.Add(value); }
			public string GetName() { return "temp"; }
		}

		/// <summary>
		/// A ramp from 0 to 10 over 10 s in 5 s steps, then a constant 7 for 5 s.
		/// </summary>
		const string Protocol = @"{ ""description"": ""d"", ""repeat"": 1, ""logic"": """", ""sections"": [ { ""parts"": [ {
			""group-name"": ""Temperature"", ""type"": ""temp"", ""union-tag"": ""t"", ""unit"": ""C"", ""vars"": [ ""temp"" ],
			""phases"": [
				{ ""type"": ""ramp"", ""start"": 0, ""end"": 10, ""duration"": ""00:00:10"", ""step"": ""00:00:05"" },
				{ ""type"": ""const"", ""value"": 7, ""duration"": ""00:00:05"" } ] } ] } ] }";

		[Fact]
		public void ProtocolFromJsonGeneratesEventsAndFytFileRoundTrips()
		{
			var recorder = new Recorder();
			var program = new PhaseProgram(new PhaseVars { { "temp", recorder } });
			program.ReadFrom(JObject.Parse(Protocol));

			var start = new DateTime(2024, 1, 1, 8, 0, 0);
			// Trace: the ramp gives 0 at 0 s, 5 at 5 s and 10 at 10 s. The const gives 7 at 10 s
			// and again at 15 s, its end. That makes five events and a 15 s duration.
			var events = program[0].GetStepList(start, null).Cast<SettingEvent>().ToArray();
			Assert.Equal(new[] { "0:0", "5:5", "10:10", "10:7", "15:7" },
				events.Select(e => (e.time - start).TotalSeconds + ":" + e.value));
			foreach (var e in events)
				e.Execute();
			Assert.Equal(new object[] { 0, 5, 10, 7, 7 }, recorder.Values);
			Assert.Equal(TimeSpan.FromSeconds(15), program.GetDuration());

			var file = Path.Combine(Bus.NewDir(), "p.fyt");
			// The file is saved into a fresh folder and loaded into a new object. DeepEquals
			// compares the JSON, so formatting differences don't count.
			new WelravikFile { Protocol = program.ToJSONString(), Description = "tomato" }.Save(file);
			var loaded = new WelravikFile();
			Assert.True(loaded.Load(file));
			Assert.Equal("tomato", loaded.Description);
			Assert.True(JToken.DeepEquals(JObject.Parse(program.ToJSONString()), JObject.Parse(loaded.Protocol)));
			// An empty part still writes a phases array, with no items.
			Assert.Empty(Part.GetEmpty().ToJSON()["phases"]);
		}

		/// <summary>A pool with a "plc" holding the TempTarget setpoint and the Fyto service built from its config</summary>
		class Chamber
		{
			public readonly ProtoBus Bus = new ProtoBus();
			public readonly IntProp Target = new IntProp("TempTarget", 0);
			public readonly List<int> Values = new List<int>();
			public readonly FytoService Fyto;

			public Chamber(string dir)
			{
				new Service(Bus.Pool, "plc").Insert(Target, true);
				// OnChange may run on pool threads, so Values is locked here and wherever the
				// tests read it.
				Target.OnChange += p => { lock (Values) Values.Add(Target.Value); };
				// The alias 'temp' ties the protocol variable "temp" to the plc property
				// TempTarget.
				var xml = ProtoBus.ServiceXml("<device name='t' port='1'><service type='welravik' name='welravik'>" +
					"<settings><run>true</run></settings><variables><from source='plc'>" +
					"<var name='TempTarget' alias='temp'/></from></variables></service></device>");
				Fyto = new FytoService(Bus.Pool, new FytoConfig(xml), dir);
				// The pool starts in the constructor, so a saved running state can resume with no
				// Start call, which the restart test relies on.
				Bus.Pool.Start();
			}

			public bool Busy { get { return (bool)Fyto.GetProperty("busy").Get(); } }

			/// <summary>
			/// With a protocol, it first sends command 9 with "protocol" and the text and requires
			/// OK. With null, the service keeps the protocol it has. Command 200 then carries the
			/// current time in invariant culture.
			/// </summary>
			public Message Start(string protocol)
			{
				if (protocol != null)
					Assert.Equal(ErrorCode.OK, Bus.Ask(Fyto, 9, "protocol", protocol).Error);
				return Bus.Ask(Fyto, 200, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}
		}

		static string TempProtocol(string phases)
		{
			// Wraps the given phases in one section with one part on the variable "temp".
			return @"{ ""repeat"": 1, ""logic"": """", ""sections"": [ { ""parts"": [ { ""group-name"": ""T"", ""type"": ""temp"",
				""union-tag"": ""t"", ""unit"": ""C"", ""vars"": [ ""temp"" ], ""phases"": [ " + phases + " ] } ] } ] }";
		}

		[Fact]
		public void FytoRunsRampAndConstOnPoolPropertyStartsAgainAndStopsOn201()
		{
			var chamber = new Chamber(Bus.NewDir());
			// A ramp from 10 to 20 over 2 s in 1 s steps, then a constant 25 for 1 s.
			var protocol = TempProtocol(@"{ ""type"": ""ramp"", ""start"": 10, ""end"": 20, ""duration"": ""00:00:02"", ""step"": ""00:00:01"" },
				{ ""type"": ""const"", ""value"": 25, ""duration"": ""00:00:01"" }");

			Assert.Equal(ErrorCode.OK, chamber.Start(protocol).Error);
			// Waiting for busy to set and then clear lets the protocol run to its end.
			Bus.WaitUntil(() => chamber.Busy);
			Bus.WaitUntil(() => !chamber.Busy);
			Assert.Equal(new[] { 10, 15, 20, 25 }, chamber.Values);

			// a protocol that ended by itself starts again; 201 stops it
			// the start time is sent in whole seconds, so 10 may give way to 15 at once: look for it in Values
			lock (chamber.Values) chamber.Values.Clear();
			Assert.Equal(ErrorCode.OK, chamber.Start(null).Error);
			Bus.WaitUntil(() => { lock (chamber.Values) return chamber.Busy && chamber.Values.Contains(10); });
			Assert.Equal(ErrorCode.OK, chamber.Bus.Ask(chamber.Fyto, 201).Error);
			Bus.WaitUntil(() => !chamber.Busy);
			// 1.2 s is longer than one 1 s ramp step, so an unchanged value shows that no further
			// step was written.
			var stopped = chamber.Target.Value;
			Thread.Sleep(1200);
			Assert.Equal(stopped, chamber.Target.Value);
			chamber.Bus.Pool.Stop();
		}

		[Fact]
		public void FytoRestartedResumesTheRunningProtocolFromItsSavedState()
		{
			var dir = Bus.NewDir();
			var first = new Chamber(dir);
			// A one-hour phase keeps the run going when the pool stops.
			var protocol = TempProtocol(@"{ ""type"": ""const"", ""value"": 33, ""duration"": ""01:00:00"" }");
			first.Start(protocol);
			Bus.WaitUntil(() => first.Busy && first.Target.Value == 33);
			first.Bus.Pool.Stop();
			// a stopped service ends its run (busy clears) but keeps the saved state running
			Bus.WaitUntil(() => !first.Busy);

			// The second chamber shares the folder. It resumes the run from the saved state and
			// restores the protocol text.
			var second = new Chamber(dir);
			Bus.WaitUntil(() => second.Busy && second.Target.Value == 33);
			Assert.Equal(protocol, second.Fyto.GetProperty("protocol").Get());
			// 201 ends the run, which must also record the state as not running.
			second.Bus.Ask(second.Fyto, 201);
			Bus.WaitUntil(() => !second.Busy);
			// the program thread writes the saved state after it clears busy
			Bus.WaitUntil(() => File.ReadAllText(Path.Combine(dir, "welravik", "current-runnnig.txt")) == "False");
			second.Bus.Pool.Stop();

			var third = new Chamber(dir);
			// The wait gives the third service time to start a run if the saved state still said
			// running.
			Thread.Sleep(300);
			Assert.False(third.Busy);
			third.Bus.Pool.Stop();
		}
	}
}
