/*
 * Process-wide helpers: a named mutex created in the static constructor reports whether this is
 * the first running instance, a shared synchronization context slot, and a per-product data folder
 * under common application data.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace SOLRENEX.Utils {
	public static class App {
		private static Mutex mutex;
		private static bool created;
		public static SynchronizationContext SyncContext;

		static App() {
			string name = AppDomain.CurrentDomain.FriendlyName;
			// The mutex name is the app domain's friendly name, so a second process with the same
			// name gets created as false.
			mutex = new Mutex(true, name, out created);
		}

		public static void Done() {
			mutex.Close();
		}

		public static bool IsSingle() {
			return created;
		}


		public static string DataPath {
			get {
				string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string company = Application.CompanyName;
				string product = Application.ProductName;
				string path = Path.Combine(common, company, product);

				// The folder is created on first read, so callers can write to it at once.
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);

				return path;
			}
		}

	}
}
