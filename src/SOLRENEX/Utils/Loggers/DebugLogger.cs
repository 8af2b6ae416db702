/*
 * A log sink named "debug" whose constructor turns on auto-flush for Debug output and adds a
 * console listener, so Debug.Write calls also reach the console.
 */
using System.Diagnostics;

namespace SOLRENEX.Utils.Loggers {
	public class DebugLogger : ILogger {
		public DebugLogger() {
			Debug.AutoFlush = true;
			Debug.Listeners.Add(new ConsoleTraceListener());
		}

		#region ILogger Members

		public void WriteLine(LogMessage msg) {
		}

		#endregion


		#region ILogger Members

		public string Name {
			get { return "debug"; }
		}

		#endregion
	}
}
