/*
 * Joins and splits paths with forward slashes, whatever the host platform uses.
 */
using System;
using System.Linq;
using System.Text;

namespace SOLRENEX.Utils {
	public static class LinuxPath {
		public static string Combine(params string[] args) {
			StringBuilder sb = new StringBuilder();
			sb.Append(args[0]);
			for (int i = 1; i < args.Length; i++) {
				// A slash is added only when the text so far doesn't already end with one, so
				// Combine("a/", "b") gives "a/b".
				if (sb[sb.Length - 1] != '/')
					sb.Append('/');
				sb.Append(args[i]);
			}
			for (int i = 0; i < sb.Length; i++) {
				if (sb[i] == '\\')
					sb[i] = '/';
			}

			return sb.ToString();
		}

		public static string GetDirectoryName(string filename) {
			// With no slash, LastIndexOf returns -1 and Math.Max turns it into 0, so the result is
			// an empty string.
			return filename.Substring(0, Math.Max(0, filename.LastIndexOf('/')));
		}
	}
}
