/*
 * Gathers the bytes that the transport pushes through OnReceive into a 64 KiB buffer kept in write
 * mode, and lets callers block until enough bytes are there. The receive handler runs on the
 * transport's thread and signals an AutoResetEvent, which Read waits on. Read rechecks the buffer
 * under its lock after each wake, until it has its count or the deadline passes.
 */
using System;
using System.Threading;

namespace SOLRENEX.ServiceModel.IO.Serial
{
	/// <summary>
	/// Blocking reads over the bytes a transport receives
	/// </summary>
	public class SerialIO
	{
		private readonly ITransport transport;
		private readonly ByteBuffer buffer = new ByteBuffer(65536);
		private readonly AutoResetEvent received = new AutoResetEvent(false);

		public SerialIO(ITransport transport)
		{
			this.transport = transport;
			transport.OnReceive += Transport_OnReceive;
		}

		private void Transport_OnReceive(ITransport sender, ByteBuffer data)
		{
			lock (buffer)
			{
				// Only what fits is taken, and any excess stays unread in the transport's buffer.
				var count = Math.Min(data.Remaining, buffer.Remaining);
				buffer.Put(data.ReadArray(count));
			}
			// An AutoResetEvent stays set until one wait consumes it, so bytes that arrive between
			// Read's check and its WaitOne still wake it.
			received.Set();
		}

		public void Reset()
		{
			// Drops every byte buffered so far.
			lock (buffer) buffer.Clear();
		}

		public void Write(byte[] data, int off, int count)
		{
			// The data is copied, so the transport gets an array of exactly count bytes.
			var packet = new byte[count];
			Buffer.BlockCopy(data, off, packet, 0, count);
			transport.Send(packet);
		}

		public byte ReadByte(TimeSpan timeout)
		{
			var data = new byte[1];
			Read(data, 0, 1, timeout);
			return data[0];
		}

		public int ReadInt(TimeSpan timeout)
		{
			var data = new byte[4];
			Read(data, 0, 4, timeout);
			return BitConverter.ToInt32(data, 0);
		}

		public void Read(byte[] data, int off, int count, TimeSpan timeout)
		{
			var end = DateTime.Now + timeout;
			while (true)
			{
				lock (buffer)
				{
					// In write mode, Pos is the number of bytes held.
					if (buffer.Pos >= count)
					{
						// Flip, read and Compact take the count oldest bytes and keep the rest
						// buffered for later reads.
						buffer.Flip();
						buffer.ReadArray(data, off, count);
						buffer.Compact();
						return;
					}
				}
				var left = end - DateTime.Now;
				// Each wait uses only the time left, so with a 5 s timeout and bytes arriving in
				// pieces the whole Read still ends after about 5 s.
				if (left <= TimeSpan.Zero || !received.WaitOne(left)) throw new TimeoutException("SerialIO: read timeout");
			}
		}
	}
}
