/*
 * Exposes a key=value file, loaded by Init into the static Current instance, as a read-only
 * indexer; a missing key throws from ValueConfig.Get.
 */
namespace SOLRENEX.Utils
{
	public class DebugConfig {

		ValueConfig data;
		public static DebugConfig Current;

		DebugConfig(string file) {
			data = new ValueConfig();
			data.Read(file);
		}

		public static void Init(string path) {
			Current = new DebugConfig(path);
		}

		public string this[string key] {
			get { return data.Get(key); }
		}
	}
}
