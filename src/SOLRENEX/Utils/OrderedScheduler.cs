/*
 * A task scheduler that runs queued tasks one at a time on thread-pool threads, in the order they
 * were queued. The first task queued while idle starts a single worker loop. The loop drains the
 * linked list and ends when the list is empty. The running flag shares the list's lock, so at most
 * one loop exists at a time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Utils {
	public class OrderedScheduler : TaskScheduler {
		LinkedList<Task> tasks = new LinkedList<Task>();
		bool running;
		static readonly ILogger logger = Logger.GetLogger(typeof(OrderedScheduler));

		public override int MaximumConcurrencyLevel { get { return 1; } }

		protected override void QueueTask(Task task) {
			lock (tasks) {
				tasks.AddLast(task);
				if (!running) {
					running = true;
					NotifyThreadPoolOfPendingWork();
				}
			}
		}

		protected override bool TryDequeue(Task task) {
			lock (tasks)
				return tasks.Remove(task);
		}

		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
			// Refusing inline execution keeps every task on the worker loop and preserves order.
			return false;
		}

		protected override IEnumerable<Task> GetScheduledTasks() {
			lock (tasks)
				return tasks.ToArray();
		}

		void NotifyThreadPoolOfPendingWork() {
			ThreadPool.UnsafeQueueUserWorkItem(_ => {
				while (true) {
					Task item;
					lock (tasks) {
						if (tasks.Count == 0) {
							// Clearing the flag inside the lock means a task queued right
							// afterwards sees false and starts a new loop, so it is never
							// stranded.
							running = false;
							break;
						}
						item = tasks.First.Value;
						tasks.RemoveFirst();
					}

					// The task runs outside the lock, so QueueTask isn't blocked while it runs.
					TryExecuteTask(item);
				}
			}, null);
		}
	}
}
