/*
 * One log record, stamped at creation with the local time and the creating thread's managed id,
 * and rendered as a single line.
 */
using System;
using System.Threading;

namespace SOLRENEX.Utils.Loggers {
	public class LogMessage {
		public DateTime Time;
		public LogLevel Level;
		public int ThreadID;
		public string Logger;
		public string Text;

		public LogMessage() {
			Time = DateTime.Now;
			ThreadID = Thread.CurrentThread.ManagedThreadId;
			// The logger name starts empty, not null, so ToString prints "[]" when no name is set.
			Logger = string.Empty;
		}

		/// <summary>
		/// The layout is day-month-year time - [thread] - [logger] - level - text. Level prints
		/// through the enum's own name, not LevelText.
		/// </summary>
		public override string ToString() {
			return string.Format("{0} - [{1}] - [{2}] - {3} - {4}",
				Time.ToString("dd-MM-yyyy HH:mm:ss"),
				ThreadID,
				Logger,
				Level,
				Text);
		}

		static readonly string[] LevelText = new string[] {
			"DEBUG",
			"NOTICE",
			"WARNING",
			"ERROR"
		};

		/// <summary>
		/// Casts the level to int and indexes LevelText, so any value outside 0 to 3 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static string LevelToText(LogLevel level) {
			return LevelText[(int)level];
		}
	}
}
