/*
 * Writes log messages to a file and builds time-stamped log file names. FileLogger is itself a
 * StreamWriter and uses its file path as its logger name. LogName returns names with a
 * date-and-time or month suffix and a .log extension. Create and CreateLog make the target folder
 * if it is missing.
 */
using System;
using System.IO;

namespace SOLRENEX.Utils.Loggers {
	public class FileLogger : StreamWriter, ILogger {

		public string Name { get; protected set; }

		/// <summary>
		/// Serializes writes from several threads so that lines from different threads don't
		/// interleave.
		/// </summary>
		private object locker = new object();

		#region Constructors

		public FileLogger(string name)
			: base(name) {
			this.Name = name;
            AutoFlush = true;
		}


		public FileLogger(string name, bool append)
			: base(name, append) {
			this.Name = name;
            AutoFlush = true;
		}



		#endregion

		#region ILogger Members

		public void WriteLine(LogMessage msg) {
            // Any failure while writing is swallowed, so logging never throws into the caller.
            try {
                lock (locker) {
                    base.WriteLine(msg.ToString());
                    Flush();
                }
            }
            catch { 
            }
		}



		#endregion
	}

	public static class LogName {
		public static string Create(string name) {
			// Keeps the folder and the base name, drops the old extension and adds
			// -year-month-day--hour-minute-second, so logs\app.txt becomes logs\app-<stamp>.log.
			name = Path.Combine(Path.GetDirectoryName(name),
				Path.GetFileNameWithoutExtension(name) + DateTime.Now.ToString("-yyyy-MM-dd--HH-mm-ss") + ".log");
			string dir = Path.GetDirectoryName(name);
			// A bare file name has an empty directory name, and this guard skips folder creation
			// for it.
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			return name;
		}

		public static string CreateMonth(string name) {
			// The stamp has month granularity, so runs in the same month share one file. Unlike
			// Create, this doesn't create the folder.
			name = Path.Combine(Path.GetDirectoryName(name),
				Path.GetFileNameWithoutExtension(name) + DateTime.Now.ToString("-yyyy-MM") + ".log");
			return name;
		}

		public static string CreateLog(string name) {
			// Ignores any folder in name and puts the file in a logs folder next to the
			// executable.
			name = Path.Combine(Path.Combine(System.Windows.Forms.Application.StartupPath, "logs"),
				Path.GetFileNameWithoutExtension(name) + DateTime.Now.ToString("-yyyy-MM-dd--HH-mm-ss") + ".log");
			string dir = Path.GetDirectoryName(name);
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			return name;
		}
	}
}
