/*
 * Puts a bounded queue and a long-running worker task between a processor, built for the given
 * transport, and this channel's OnMessage subscribers, so handlers run on the worker rather than
 * on the processor's own thread. ProcessMessage is subscribed to the processor and enqueues into
 * fifo; TaskProcessMessage waits on signal, dequeues and passes each message to InvokeMessage.
 * Send and Query go straight to the processor, and State and OnState mirror it, with this channel
 * named as the sender. Start launches the worker before the processor, and Stop sets signal so the
 * worker can see the stop and return.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SOLRENEX.ServiceModel.IO;

using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel
{
	public partial class Channel<T, P> : IChannel<T>
		where T : class
		where P : IProcessor<T>
	{
		private static ILogger logger = Logger.GetLogger<Channel<T, P>>();

		#region IChannel<T> Members

		private P processor;
		private int capacity;
		private Task messageTask;

		public event MessageHandler<T> OnMessage;

		public string Name
		{
			get
			{
				return GetType().PrettyName() + "-" + processor.Transport.Name;
			}
		}

		public ModuleState State
		{
			get
			{
				return processor.State;
			}
		}

		public event ModuleStatehandler OnState;

		public IO.ITransport Transport { get { return processor.Transport; } }

		public P Processor
		{
			get
			{
				return processor;
			}
		}

		public Channel(IO.ITransport transport, int capacity)
		{
			this.capacity = capacity;

			fifo = new Queue<T>();
			signal = new ManualResetEvent(false);

			// Default wait used by the one-argument Query: 20 seconds.
			Timeout = TimeSpan.FromSeconds(20);

			// P must have a public constructor that takes the transport; otherwise Activator
			// throws MissingMethodException.
			processor = (P)Activator.CreateInstance(typeof(P), transport);
			processor.OnMessage += ProcessMessage;

			messageTask = new Task(TaskProcessMessage, TaskCreationOptions.LongRunning);
			// The sender is replaced with this channel, which is what lets ChannelServer cast the
			// module it receives back to IChannel<T>.
			processor.OnState += (IModule sender, ModuleState state) => { if (OnState != null) OnState(this, state); };
		}

		public virtual void Start()
		{
			if (messageTask != null) messageTask.Start();
			processor.Start();
		}

		public virtual void Stop()
		{
			// The processor is stopped before signal is set, so the worker that wakes reads
			// STOPPED and returns instead of waiting again.
			processor.Stop();
			signal.Set();
		}

		public void Send(T message)
		{
			processor.Send(message);
		}

		public T Query(T message)
		{
			return Query(message, Timeout);
		}

		public T Query(T message, TimeSpan timeout)
		{
			return processor.Query(message, timeout);
		}

		#endregion //IChannel Members

		#region MassageProcessing

		private void ProcessMessage(T message)
		{
			// Back-pressure: with capacity 256 and 256 messages queued, the processor's calling
			// thread is held here, rechecking every 500 ms, until the worker takes one out.
			while (fifo.Count >= capacity)
			{
				logger.Warn("queu is FULL !!!");
				Thread.Sleep(500);
			}

			fifo.SafeEnqueue(signal, message);
		}

		private void TaskProcessMessage()
		{
			while (true)
			{
				signal.WaitOne();
				// Each wake-up checks for STOPPED first, so the wake from Stop ends the task
				// without handling another message.
				if (State == ModuleState.STOPPED) return;
				T message;
				if (fifo.SafeDequeue(signal, out message)) InvokeMessage(message);
			}
		}

		private void InvokeMessage(T message)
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
		#endregion //MessageProcessing
	}
}
