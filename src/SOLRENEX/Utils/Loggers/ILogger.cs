/*
 * Log levels, ordered from All up to None, and the interface that each log sink implements.
 */
namespace SOLRENEX.Utils.Loggers {
	public delegate void EventLog(LogMessage msg);

	public enum LogLevel {
		All,
		DEBUG,
		INFO,
		WARN,
		ERROR,
		None
	}

	public interface ILogger {
		string Name { get; }

		void WriteLine(LogMessage msg);
	}
}
