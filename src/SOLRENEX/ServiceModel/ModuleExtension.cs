/*
 * Blocks the caller until a module reaches a given state, optionally with a timeout. ModuleEvent
 * subscribes to OnState and also checks the current state at once, so a module that is already in
 * that state returns immediately. A timeout raises TimeoutException, and the handler is removed
 * when the using block disposes the event.
 */
using System;
using System.Threading;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel
{
	public static class ModuleExtension
	{
		public static void WaitForState(this IModule module, ModuleState state, TimeSpan timeout)
		{
			using (var me = new ModuleEvent(module, state))
			{
				if (!me.WaitOne(timeout)) throw new TimeoutException(string.Format("WaitForState: {0}", state));
			}
		}

		public static void WaitForState(this IModule module, ModuleState state)
		{
			using (var me = new ModuleEvent(module, state))
			{
				if (!me.WaitOne()) throw new TimeoutException(string.Format("WaitForState: {0}", state));
			}
		}

		private class ModuleEvent : EventWaitHandle, IDisposable
		{
			private IModule module;
			private ModuleState expected;

			public ModuleEvent(IModule module, ModuleState expected)
				: base(false, EventResetMode.ManualReset)
			{
				this.module = module;
				this.expected = expected;
				module.OnState += TestState;
				// The immediate check covers a state that was reached before the subscription was
				// made.
				TestState(module, module.State);
			}

			void TestState(IModule module, ModuleState state)
			{
				if (state == expected) Set();
			}

			/// <summary>
			/// using calls through IDisposable, which reaches this implementation: it unsubscribes
			/// and then releases the handle through WaitHandle's public Dispose.
			/// </summary>
			void IDisposable.Dispose()
			{
				module.OnState -= TestState;
				this.Dispose();
			}

		}
	}
}
