/*
 * Declares Channel's message queue, its wake-up event and a settable Timeout.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLRENEX.ServiceModel
{
	public partial class Channel<T, P>
	{
		private Queue<T> fifo;
		private ManualResetEvent signal;

		public TimeSpan Timeout { get; set; }
	}
}
