/*
 * A front-end logger that forwards each message to the sinks registered through Add. A Logger
 * instance holds only a name. The sinks live in one static event shared by all instances, so
 * adding or removing a sink affects every logger at once. The static constructor gathers header
 * lines about the program, its version, the OS, the machine and the .NET runtime. Init writes
 * these as INFO lines under the name Main, and Done writes END under that name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Management;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Utils.Loggers {
	/// <summary>
	/// Logger zastepuje funkcjonalnosc Trace
	/// </summary>
	public class Logger : ILogger {

		public string Name { get; protected set; }

		/// <summary>
		/// Sinks subscribe with their WriteLine method. Remove detaches a sink only when given the
		/// same instance that was added.
		/// </summary>
		private static event EventLog OnLog;

		/// <summary>
		/// Lines added after Init are written only if Init runs again.
		/// </summary>
		static List<string> Headers = new List<string>();

		#region ILogger Members

		public void WriteLine(LogMessage msg) {
			try {
				// Sinks run in the order they were added. An exception from one is swallowed here,
				// but it also skips the sinks after it for that message.
				if (OnLog != null)
					OnLog(msg);
			}
			catch { }
		}


		#endregion

		#region Constructors
        static Logger() {
            Assembly assm = Assembly.GetEntryAssembly();
            // With no entry assembly, the static constructor returns early and adds no header
            // lines.
            if (assm == null)
                return;

            FileVersionInfo fVer = FileVersionInfo.GetVersionInfo(assm.Location);

            Headers.Add(string.Format("Program:    {0}", Application.ExecutablePath));
            Headers.Add(string.Format("Version:    {0}", fVer.FileVersion));
            Headers.Add(string.Format("OS Version: {0}", Environment.OSVersion));
            Headers.Add(string.Format("OS Name:    {0}, OS Type: {1}", GetFriendlyOSName(), Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"));
            Headers.Add(string.Format("PC Name:    {0}, User: {1}", Environment.MachineName, Environment.UserName));
            Headers.Add(string.Format("NET:        {0}", Environment.Version));
        }



		private Logger(string name) {
			this.Name = name;
		}

        #endregion

		#region Static methods

		public static ILogger GetLogger(string name) {
			return new Logger(name);
		}

		public static ILogger GetLogger(Type type) {
			// The name comes from PrettyName, so loggers made for the same type share a name.
			return new Logger(type.PrettyName());
		}

		public static ILogger GetLogger<T>() {
			return new Logger(typeof(T).PrettyName());
		}

		/// <summary>
		/// Call this after the sinks are added, or the header lines reach no sink.
		/// </summary>
		public static void Init() {
            var logger = GetLogger("Main");
            foreach (var l in Headers) {
                logger.Info(l);
			}
		}

		public static void Done() {
            var logger = GetLogger("Main");
            logger.Info("END");
		}

		public static void Add(ILogger logger) {
			// Adding the same sink twice subscribes it twice, so it gets every message twice.
			OnLog += logger.WriteLine;
		}

		public static void Remove(ILogger logger) {
			OnLog -= logger.WriteLine;
		}

        public static void AddHeaderLine(string line) {
            Headers.Add(line);
        }

        public static IEnumerable<string> GetHeaders() {
            return Headers;
        }

        #endregion

        /// <summary>
        /// Asks WMI for the OS caption and takes the first result. A query failure or no result
        /// gives "Unknown", so the static constructor never fails here.
        /// </summary>
        private static string GetFriendlyOSName()
        {
            object res = null;
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                res = mos.Get()
                    .OfType<ManagementObject>()
                    .Select(x => x.GetPropertyValue("Caption"))
                    .FirstOrDefault();
            }
            catch (Exception) { }

            if (res == null)
                return "Unknown";

            return res.ToString();
        }


	}
}
