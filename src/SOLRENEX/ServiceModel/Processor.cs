/*
 * Abstract base for message processors over a transport. Start, Stop and State are the transport's
 * own, and its state events are raised again with this processor as the sender. Subclasses
 * implement Send and IsAnswer, and pass received messages to InvokeMessage. Query pairs a request
 * with its reply through a Matcher.
 */
using System;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;

using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel
{
	public abstract class Processor<T> : IProcessor<T>
	{
		private static ILogger logger = Logger.GetLogger(typeof(Processor<T>));
		public ITransport Transport { get; private set; }

		public Processor(ITransport transport)
		{
			Transport = transport;
			transport.OnState += (sender, state) => { if (OnState != null) OnState(this, state); };
		}

		#region IModule Members

		public string Name
		{
			get { return GetType().PrettyName(); }
		}

		public ModuleState State
		{
			get { return Transport.State; }
		}

		public event ModuleStatehandler OnState;


		public virtual void Start()
		{
			Transport.Start();
		}

		public virtual void Stop()
		{
			Transport.Stop();
		}


		public event MessageHandler<T> OnMessage;

		public abstract bool IsAnswer(T query, T answer);

		public virtual T Query(T message, TimeSpan timeout)
		{
			// The matcher subscribes before Send, so a reply that arrives quickly is not missed.
			// Disposing it removes that subscription, on a timeout too.
			using (var matcher = new Matcher<T>(this, message))
			{
				Send(message);
				if (!matcher.WaitOne(timeout)) throw new TimeoutException();
				return matcher.Answer;
			}
		}

		public abstract void Send(T message);
		#endregion

		/// <summary>
		/// Subclasses call this for each received message; handler exceptions are logged rather
		/// than passed on.
		/// </summary>
		protected void InvokeMessage(T message)
		{
			try
			{
				if (OnMessage != null) OnMessage(message);
			}
			catch (Exception e)
			{
				logger.Error("InvokeMessage: {0}", e.Message);
			}
		}
	}
}
