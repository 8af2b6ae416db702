/*
 * Pairs a queue with a wait handle under a lock on the queue: enqueuing sets the handle, and
 * dequeuing resets it once the queue is empty, so the handle stays signalled while items remain.
 */
using System.Collections.Generic;
using System.Threading;

namespace SOLRENEX.Utils.Extensions {
	public static class QueueExtension {
		public static void SafeEnqueue<T>(this Queue<T> queue, EventWaitHandle signal, T item) {
			lock (queue) {
				queue.Enqueue(item);
				signal.Set();
			}
		}

		public static bool SafeDequeue<T>(this Queue<T> queue, EventWaitHandle signal, out T item) {
			lock (queue) {
				item = default(T);
				if (queue.Count == 0) {
					signal.Reset();
					return false;
				}
				item = queue.Dequeue();
				// The handle is reset after taking the last item, so a waiter is not woken for an
				// empty queue.
				if (queue.Count == 0)
					signal.Reset();
				return true;
			}
		}
	}
}
