/*
 * Base class for a simple life-cycle state machine: CREATED to READY on Start, and to STOPPED on
 * Stop, with restart allowed from STOPPED. Changes happen under StateLock and are raised through
 * OnState, and handler exceptions are logged rather than passed on.
 */
using System;
using System.Linq;
using SOLRENEX.Utils.Loggers;

using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel
{
	public class Module : IModule, IDisposable
	{

		private static ILogger logger = Logger.GetLogger(typeof(Module));

		public event ModuleStatehandler OnState;

		protected object StateLock = new object();
		public ModuleState State { get; protected set; }
		public string Name { get; protected set; }

		public Module()
		{
			Name = GetType().PrettyName();
			State = ModuleState.CREATED;
		}
		public Module(string name)
		{
			Name = name;
			State = ModuleState.CREATED;
		}

		public virtual void Dispose()
		{
		}

		public virtual void Start()
		{
			lock (StateLock)
			{
				// Starting from READY, or from any state other than CREATED or STOPPED, throws.
				if (State != ModuleState.CREATED && State != ModuleState.STOPPED) throw new ModuleException("{0} : Start from({1})", Name, State);
				SetState(ModuleState.READY);
			}
		}

		public virtual void Stop()
		{
			lock (StateLock)
			{
				// Stopping twice does nothing, but stopping a module that was never started
				// throws.
				if (State == ModuleState.STOPPED) return;
				if (State == ModuleState.CREATED) throw new ModuleException("{0} : Stop from({1})", Name, State);
				SetState(ModuleState.STOPPED);
			}
		}

		protected virtual void SetState(ModuleState state)
		{
			State = state;
			// OnState handlers run while StateLock is still held, so a Start or Stop from another
			// thread waits until they finish.
			Invoke(state);
		}

		protected void Invoke(ModuleState state)
		{
			try
			{
				if (OnState != null) OnState(this, state);
			}
			catch (Exception e)
			{
				logger.Error("SetState: {0}", e.Message);
			}
		}
	}
}
