/*
 * A log sink that prints each formatted message to the console under the name "console".
 */
using System;

namespace SOLRENEX.Utils.Loggers {
	public class ConsoleLogger : ILogger {

		public ConsoleLogger() {
			
		}

		#region ILogger Members

		public void WriteLine(LogMessage msg) {
			Console.WriteLine(msg.ToString());
		}

		#endregion


		#region ILogger Members


		public string Name {
			get { return "console"; }
		}

		#endregion
	}
}
