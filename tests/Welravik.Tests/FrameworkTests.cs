/*
 * Tests framework parts that need no hardware: the message wire format through MessageProcessor
 * over an in-memory transport, Prop waiting, old config and file utilities, ByteBuffer compaction,
 * logger fan-out, and the Fluorcam common plugin loader, class-ID storage and frame data.
 * MemoryTransport replaces a port. Whatever the processor sends is kept in Sent, and Receive feeds
 * bytes back through a buffer that persists between calls, so one packet can arrive split over
 * several calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using SOLRENEX.Fluorcam.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.Utils.Loggers;
using Xunit;

namespace Welravik.Tests
{
	/// <summary>An ITransport that keeps what is sent and hands received bytes to the processor</summary>
	public class MemoryTransport : Module, ITransport
	{
		/// <summary>
		/// Every array passed to Send, in order; the wire test takes its single packet from here
		/// and feeds it back.
		/// </summary>
		public readonly List<byte[]> Sent = new List<byte[]>();
		/// <summary>
		/// Capacity 4096; it is kept across Receive calls, so a partial packet waits here for the
		/// rest.
		/// </summary>
		private readonly ByteBuffer buffer = new ByteBuffer(4096);
		public event TransportReceiveHandler OnReceive;

		public void Send(byte[] data) { Sent.Add(data); }

		public void Receive(byte[] data, int off, int count)
		{
			// Append the bytes, flip to read mode, and let the handler read what it can. Compact
			// then moves the unread tail to the front for the next call. Compact runs in finally,
			// so a handler that throws still leaves the buffer ready for writing.
			buffer.Put(data, off, count);
			buffer.Flip();
			try
			{
				// A handler must be attached before Receive is called; here the MessageProcessor
				// subscribes in its constructor call above.
				OnReceive(this, buffer);
			}
			finally
			{
				buffer.Compact();
			}
		}
	}

	public class FrameworkTests
	{
		[Fact]
		public void MessageWireFormatRoundTripsEveryTypeAcrossTwoReceives()
		{
			var transport = new MemoryTransport();
			var processor = new MessageProcessor(transport);
			var received = new List<Message>();
			processor.OnMessage += received.Add;
			// Nine payload types: int, double, string, byte array, long, bool, byte, short and
			// float.
			var payload = new object[] { 7, 2.5, "text", new byte[] { 1, 2, 3 }, 1L << 40, true, (byte)9, (short)-3, 1.5f };
			// Header fields are seq 11, service 3, channel 4, command 250 and OK; they are checked
			// back after decoding.
			processor.Send(new Message(null, 11, 3, 4, 250, ErrorCode.OK, payload));
			var bytes = transport.Sent.Single();

			// The first 30 bytes are not a whole packet, so no message is raised until the rest
			// arrives.
			transport.Receive(bytes, 0, 30);
			Assert.Empty(received);
			transport.Receive(bytes, 30, bytes.Length - 30);

			var msg = received.Single();
			Assert.Equal(new[] { 11, 3, 4, 250, ErrorCode.OK }, new[] { msg.SeqID, msg.ServiceID, msg.ChannelID, msg.Command, msg.Error });
			Assert.Equal(payload, msg.Payload);

			// a packet whose string length is corrupt is refused; the next packet is read whole
			var bad = new List<byte>(BitConverter.GetBytes(25));
			bad.AddRange(new byte[20]);
			bad.Add((byte)ParamType.STRING);
			bad.AddRange(BitConverter.GetBytes(-1));
			// Decoding the bad packet throws out of Receive, and the valid packet fed after it
			// must still decode, making two messages in all.
			Assert.ThrowsAny<Exception>(() => transport.Receive(bad.ToArray(), 0, bad.Count));
			transport.Receive(bytes, 0, bytes.Length);
			Assert.Equal(2, received.Count);
		}

		[Fact]
		public void PropertyWaitForSeesValueSetLaterFromNull()
		{
			// The value starts null and another task sets "done" after 100 ms; WaitFor must see
			// that change within 5 s.
			var note = new Prop<string>("note", null);
			System.Threading.Tasks.Task.Run(() => { System.Threading.Thread.Sleep(100); note.Set("done"); });
			note.WaitFor("done", TimeSpan.FromSeconds(5));
		}

		[Fact]
		public void OldUtilsKeepWholeValuesAndNames()
		{
			var dir = Bus.NewDir();
			// The value itself contains = and ;, so only the first = on the line may split the
			// name from the value.
			File.WriteAllText(Path.Combine(dir, "debug.cfg"), "db=Server=127.0.0.1;Port=3306\n");
			var cfg = new ValueConfig();
			cfg.Read(Path.Combine(dir, "debug.cfg"));
			Assert.Equal("Server=127.0.0.1;Port=3306", cfg["db"]);

			// The directory is passed with a trailing separator, and only the bare file name comes
			// back.
			Assert.Equal(new[] { "debug.cfg" }, new SOLRENEX.Utils.Files.FileSearch(dir + Path.DirectorySeparatorChar, "*.cfg").Seacrh());
			// A bare file name has an empty directory part.
			Assert.Equal("", LinuxPath.GetDirectoryName("debug.cfg"));
		}

		[Fact]
		public void ByteBufferCompactKeepsUnreadBytes()
		{
			var buffer = new ByteBuffer(16);
			// Four bytes of an int plus one more byte: after the int is read, Compact keeps byte 5
			// at the front, so the 6 put next lands right after it, leaving 2 bytes to read.
			buffer.Put(BitConverter.GetBytes(0x01020304));
			buffer.Put((byte)5);
			buffer.Flip();
			Assert.Equal(0x01020304, buffer.ReadInt());
			buffer.Compact();
			buffer.Put((byte)6);
			buffer.Flip();
			Assert.Equal(2, buffer.Remaining);
			Assert.Equal(new byte[] { 5, 6 }, buffer.ReadArray(2));
		}

		class Sink : ILogger
		{
			/// <summary>
			/// Every line the logger hands over, in order.
			/// </summary>
			public readonly List<LogMessage> Lines = new List<LogMessage>();
			public string Name { get { return "sink"; } }
			public void WriteLine(LogMessage msg) { Lines.Add(msg); }
		}

		[Fact]
		public void LoggerFansOutToRegisteredSinks()
		{
			var sink = new Sink();
			// Logger is static, so the sink is removed right after use; the line logged after
			// removal must not reach it.
			Logger.Add(sink);
			Logger.GetLogger<FrameworkTests>().Warn("value {0}", 42);
			Logger.Remove(sink);
			Logger.GetLogger<FrameworkTests>().Warn("after");

			// Filtered by text, because lines logged by other tests at the same time can reach the
			// shared sink too.
			var line = sink.Lines.Single(l => l.Text.StartsWith("value"));
			Assert.Equal("value 42", line.Text);
			Assert.Equal(LogLevel.WARN, line.Level);
			// The logger name is the short name of the generic type argument.
			Assert.Equal("FrameworkTests", line.Logger);
			Assert.DoesNotContain(sink.Lines, l => l.Text == "after");
		}
	}

	public class FluorcamCommonTests
	{
		public class LampConfig : XConfig
		{
			public LampConfig(XElement root) : base(root) { }
			/// <summary>
			/// Power comes from the power attribute of the lamp element; Mode reads the mode value,
			/// defaulting to "auto".
			/// </summary>
			public int Power { get { return ReadAttribute<int>("lamp", "power"); } }
			public string Mode { get { return ReadValueDef("mode", "auto"); } }
		}

		/// <summary>
		/// The attribute ties the plugin to LampConfig; the test expects the manager to build that
		/// config from the plugin section and pass it to the constructor.
		/// </summary>
		[XConfig(typeof(LampConfig))]
		public class LampPlugin : IPlugin
		{
			public readonly LampConfig Config;
			public LampPlugin(LampConfig config) { Config = config; }
			public string Name { get { return "lamp"; } }
			public void Start() { }
			public void Stop() { }
		}

		/// <summary>
		/// "lamp-state" is the class ID written with the object and registered with ClassFactory,
		/// so ReadObject can create the type again.
		/// </summary>
		[NameID(ID = "lamp-state")]
		public class LampState : IStorable
		{
			public int Power;
			/// <summary>
			/// Power is four bytes, written and read with BinaryWriter and BinaryReader.
			/// </summary>
			public void LoadFrom(Stream stream) { Power = new BinaryReader(stream).ReadInt32(); }
			public void SaveTo(Stream stream) { new BinaryWriter(stream).Write(Power); }
		}

		[Fact]
		public void PluginManagerLoadsPluginByTypeNameWithItsConfigSection()
		{
			// The type attribute holds the assembly-qualified name; the nested lamp element
			// supplies power 40, and with no mode element Mode falls back to "auto".
			var cfg = XConfig.Parse("<plugins><plugin type='" + typeof(LampPlugin).AssemblyQualifiedName + "'><lamp power='40'/></plugin></plugins>")
				.GetSections<PluginConfig>("plugin");
			var manager = new PluginManager();
			manager.LoadPlugins(cfg);

			var plugin = (LampPlugin)manager.Single();
			Assert.Equal(40, plugin.Config.Power);
			Assert.Equal("auto", plugin.Config.Mode);
		}

		[Fact]
		public void StorableObjectIsWrittenWithItsClassIdAndReadBack()
		{
			// The class ID must be registered before any object is read back.
			ClassFactory.Register("lamp-state", typeof(LampState));
			var stream = new MemoryStream();
			stream.WriteObject(new LampState { Power = 77 });
			stream.Position = 0;
			Assert.Equal(77, stream.ReadObject<LampState>().Power);

			// The same object also round-trips through a temp file.
			var file = Path.GetTempFileName();
			new LampState { Power = 5 }.SaveToFile(file);
			var loaded = new LampState();
			loaded.LoadFromFile(file);
			Assert.Equal(5, loaded.Power);
		}

		[Fact]
		public void FrameDataSavedAndLoaded()
		{
			// Width 3, height 2, 12 bits, 2 bytes, as read back below: six pixels, all 0 except
			// one at 4000.
			var frame = new FrameData(3, 2, 12, 2);
			frame.Pixels[4] = 4000;
			var stream = new MemoryStream();
			frame.SaveTo(stream);
			stream.Position = 0;
			var copy = new FrameData();
			copy.LoadFrom(stream);
			Assert.Equal(new[] { 3, 2, 12, 2 }, new[] { copy.Width, copy.Height, copy.Bits, copy.Bytes });
			Assert.Equal(frame.Pixels, copy.Pixels);
			// One histogram bin per 12-bit value (4096 bins); GetMinMax fills it, counting 5
			// pixels at 0 and 1 at 4000, with min 0 and max 4000.
			var hist = new int[1 << 12];
			ushort min, max;
			copy.GetMinMax(out min, out max, hist);
			Assert.Equal(new[] { 0, 4000, 5, 1 }, new[] { min, max, hist[0], hist[4000] });
		}
	}
}
