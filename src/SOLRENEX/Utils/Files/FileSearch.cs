/*
 * Lists the files that match a mask in a folder and all its subfolders, yielding each path
 * relative to that folder.
 */
using System.Collections.Generic;
using System.IO;

namespace SOLRENEX.Utils.Files {
	public class FileSearch {
		string path;
		string mask;

		public FileSearch(string path, string mask) {
			this.path = path;
			this.mask = mask;
		}

		public IEnumerable<string> Seacrh() {

			var files = Directory.EnumerateFiles(path, mask, SearchOption.AllDirectories);

			foreach (var f in files) {
				// Trailing separators are trimmed first so that the +1 skips exactly one
				// separator: with path "C:\data\" and file "C:\data\a\b.txt" the result is
				// "a\b.txt".
				yield return f.Substring(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);
			}
		}
	}
}
