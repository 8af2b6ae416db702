/*
 * Acts as a manual-reset wait handle that becomes set when the processor delivers a message that
 * IsAnswer accepts for the stored query, and it keeps that message in Answer. It subscribes when
 * constructed and unsubscribes on Dispose; any later matching message replaces Answer.
 */
using System.Threading;

namespace SOLRENEX.ServiceModel
{
	public class Matcher<T> : EventWaitHandle
	{
		private IProcessor<T> processor;
		private T query;
		public T Answer { get; private set; }

		public Matcher(IProcessor<T> processor, T message)
			: base(false, EventResetMode.ManualReset)
		{
			query = message;
			this.processor = processor;
			processor.OnMessage += ProcessMessage;
			Answer = default(T);
		}

		protected override void Dispose(bool explicitDisposing)
		{
			processor.OnMessage -= ProcessMessage;
			base.Dispose(explicitDisposing);
		}

		private void ProcessMessage(T message)
		{
			if (processor.IsAnswer(query, message))
			{
				Answer = message;
				Set();
			}
		}
	}
}
