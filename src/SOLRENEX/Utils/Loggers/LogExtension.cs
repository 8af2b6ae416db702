/*
 * Extension methods that wrap text or an exception in a LogMessage with a level and the logger's
 * own name, then pass it to the logger's WriteLine. The overloads with args build the text with
 * string.Format, so braces in txt must be doubled whenever args are given. The overloads without
 * args pass txt as it is. The Info, Debug, Warn and Error shortcuts fix the level to INFO, DEBUG,
 * WARN and ERROR.
 */
using System;

namespace SOLRENEX.Utils.Loggers {
	public static class LogExtension {
		public static void WriteLine(this ILogger logger, LogLevel level, string txt) {
			logger.WriteLine(new LogMessage() { Level = level, Text = txt, Logger = logger.Name, });
		}

		/// <summary>
		/// Formatting runs before the logger sees the message, so a bad format string or too few
		/// args throws FormatException at the call site, even for sinks that catch their own
		/// errors.
		/// </summary>
		public static void WriteLine(this ILogger logger, LogLevel level, string txt, params object[] args) {
			logger.WriteLine(new LogMessage() { Level = level, Text = string.Format(txt, args), Logger = logger.Name, });
		}

		/// <summary>
		/// Same as Error(Exception): the level is ERROR and the text is the exception's ToString,
		/// which includes inner exceptions and the stack trace.
		/// </summary>
		public static void WriteLine(this ILogger logger, Exception e) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.ERROR, Text = e.ToString(), Logger = logger.Name });
		}

		public static void Info(this ILogger logger, string txt) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.INFO, Text = txt, Logger = logger.Name });
		}

		/// <summary>
		/// With an empty args array, string.Format still parses txt, so a lone brace throws here
		/// but not in the single-argument overload.
		/// </summary>
		public static void Info(this ILogger logger, string txt, params object[] args) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.INFO, Text = string.Format(txt, args), Logger = logger.Name });
		}

		public static void Debug(this ILogger logger, string text) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.DEBUG, Text = text, Logger = logger.Name });
		}

		public static void Debug(this ILogger logger, string txt, params object[] args) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.DEBUG, Text = string.Format(txt, args), Logger = logger.Name });
		}

		public static void Warn(this ILogger logger, string txt) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.WARN, Text = txt, Logger = logger.Name });
		}

		public static void Warn(this ILogger logger, string txt, params object[] args) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.WARN, Text = string.Format(txt, args), Logger = logger.Name });
		}

		public static void Error(this ILogger logger, string text) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.ERROR, Text = text, Logger = logger.Name });
		}

		public static void Error(this ILogger logger, string txt, params object[] args) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.ERROR, Text = string.Format(txt, args), Logger = logger.Name });
		}

		public static void Error(this ILogger logger, Exception e) {
			logger.WriteLine(new LogMessage() { Level = LogLevel.ERROR, Text = e.ToString(), Logger = logger.Name });
		}
	}
	
	
}
