/*
 * Accepts connections from a transport server and wraps each one in its own Channel, keeping the
 * live ones in channels. Messages from every client are raised through one OnMessage, and Send
 * broadcasts to all connected channels under the list lock. A channel reporting DISCONNECTED is
 * stopped, removed and announced through OnDisconnect. State and OnState come from the server
 * itself.
 */
using System;
using System.Collections.Generic;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils.Loggers;

using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel
{
	public class ChannelServer<T, P> : IChannel<T>
		where T : class
		where P : IProcessor<T>
	{
		protected List<IChannel<T>> channels = new List<IChannel<T>>();
		private static ILogger logger = Logger.GetLogger(typeof(ChannelServer<T, P>));
		public delegate void ChannelHandler(ChannelServer<T, P> sender, IChannel<T> channel);

		public event MessageHandler<T> OnMessage;
		public event ChannelHandler OnConnect;
		public event ChannelHandler OnDisconnect;

		/// <summary>
		/// There is no single transport behind many clients, so this returns null.
		/// </summary>
		public ITransport Transport { get { return null; } }


		ITransportServer server;

		public ChannelServer(ITransportServer server)
		{
			this.server = server;
			server.OnConnect += Server_OnConnect;
		}

		#region IChannel<T> Members

		public string Name
		{
			get
			{
				return GetType().PrettyName();
			}
		}

		public ModuleState State
		{
			get
			{
				return server.State;
			}
		}

		public event ModuleStatehandler OnState
		{
			add { server.OnState += value; }
			remove { server.OnState -= value; }
		}


		public void Start()
		{
			server.Start();
		}

		public void Stop()
		{
			// A snapshot is iterated because stopping a channel can lead to Channel_OnState
			// removing it from the list.
			foreach (var s in channels.ToArray()) s.Stop();
			server.Stop();
		}

		public virtual void Send(T message)
		{
			lock (channels) foreach (var c in channels) c.Send(message);
		}

		private void Server_OnConnect(ITransport transport)
		{
			// Each client gets a queue capacity of 256 messages.
			var channel = new Channel<T, P>(transport, 256);

			lock (channels)
			{
				channels.Add(channel);
			}

			channel.OnMessage += InvokeMessage;
			channel.OnState += Channel_OnState;
			channel.Start();

			if (OnConnect != null) OnConnect(this, channel);
		}

		private void Channel_OnState(IModule module, ModuleState state)
		{
			// Only DISCONNECTED is handled. The cast holds because Channel forwards state events
			// with itself as the sender.
			if (state != ModuleState.DISCONNECTED) return;
			var channel = (IChannel<T>)module;
			channel.Stop();

			lock (channels)
			{
				channels.Remove(channel);
			}

			if (OnDisconnect != null) OnDisconnect(this, channel);
		}

		private void InvokeMessage(T message)
		{
			try
			{
				if (OnMessage != null) OnMessage(message);
			}
			catch (Exception e)
			{
				logger.Error("InvokeMessage; {0}", e.Message);
			}
		}

		/// <summary>
		/// A broadcast has no single reply to match, so both Query overloads throw
		/// NotSupportedException.
		/// </summary>
		public T Query(T message)
		{
			throw new NotSupportedException();
		}
		public T Query(T message, TimeSpan timeout)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
