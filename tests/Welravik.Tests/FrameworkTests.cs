using System;
using System.Collections.Generic;
using System.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.Utils.Loggers;
using Xunit;

namespace Welravik.Tests
{
	/// <summary>An ITransport that keeps what is sent and hands received bytes to the processor</summary>
	public class MemoryTransport : Module, ITransport
	{
		public readonly List<byte[]> Sent = new List<byte[]>();
		private readonly ByteBuffer buffer = new ByteBuffer(4096);
		public event TransportReceiveHandler OnReceive;

		public void Send(byte[] data) { Sent.Add(data); }

		public void Receive(byte[] data, int off, int count)
		{
			buffer.Put(data, off, count);
			buffer.Flip();
			OnReceive(this, buffer);
			buffer.Compact();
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
			var payload = new object[] { 7, 2.5, "text", new byte[] { 1, 2, 3 }, 1L << 40, true, (byte)9, (short)-3, 1.5f };
			processor.Send(new Message(null, 11, 3, 4, 250, ErrorCode.OK, payload));
			var bytes = transport.Sent.Single();

			transport.Receive(bytes, 0, 30);
			Assert.Empty(received);
			transport.Receive(bytes, 30, bytes.Length - 30);

			var msg = received.Single();
			Assert.Equal(new[] { 11, 3, 4, 250, ErrorCode.OK }, new[] { msg.SeqID, msg.ServiceID, msg.ChannelID, msg.Command, msg.Error });
			Assert.Equal(payload, msg.Payload);
		}

		[Fact]
		public void ByteBufferCompactKeepsUnreadBytes()
		{
			var buffer = new ByteBuffer(16);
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
			public readonly List<LogMessage> Lines = new List<LogMessage>();
			public string Name { get { return "sink"; } }
			public void WriteLine(LogMessage msg) { Lines.Add(msg); }
		}

		[Fact]
		public void LoggerFansOutToRegisteredSinks()
		{
			var sink = new Sink();
			Logger.Add(sink);
			Logger.GetLogger<FrameworkTests>().Warn("value {0}", 42);
			Logger.Remove(sink);
			Logger.GetLogger<FrameworkTests>().Warn("after");

			var line = sink.Lines.Single(l => l.Text.StartsWith("value"));
			Assert.Equal("value 42", line.Text);
			Assert.Equal(LogLevel.WARN, line.Level);
			Assert.Equal("FrameworkTests", line.Logger);
			Assert.DoesNotContain(sink.Lines, l => l.Text == "after");
		}
	}
}
