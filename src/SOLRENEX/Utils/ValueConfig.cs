/*
 * A string key/value store that reads and writes UTF-8 text files of key=value lines. Read merges
 * the file into the current values and overwrites duplicate keys, so calling it twice layers one
 * file over another. Get throws for a missing key. TryGet returns null or a default value instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SOLRENEX.Utils {
    public class ValueConfig {
        Dictionary<string, string> values = new Dictionary<string, string>();

        public string this[string key] {
            get {
                return Get(key);
            }
            set {
                Set(key, value);
            }
        }

        public void Set(string key, string value) {
            // Adds or replaces, so setting an existing key never throws.
            if (values.ContainsKey(key)) values[key] = value;
            else {
                values.Add(key, value);
            }
        }
        public void Set(string key, int value) {
            Set(key, value.ToString());
        }

        public string Get(string key) {
            if (values.ContainsKey(key))
                return values[key];
            else
                throw new Exception(string.Format("Key {0} is not in collection!", key));
        }

        public string TryGet(string key) {
            if (values.ContainsKey(key))
                return values[key];
            else
                return null;
        }

        public int TryGet(string key, int def) {
            // The default is used only when the key is absent. A stored value that isn't an
            // integer throws FormatException.
            if (values.ContainsKey(key))
                return int.Parse(values[key]);
            else
                return def;
        }

        public void Read(string path) {

            using (StreamReader reader = new StreamReader(path, Encoding.UTF8)) {
                string text;

                while ((text = reader.ReadLine()) != null) {
                    // Blank lines and lines that don't start with a letter, such as those starting
                    // with '#', ' ' or a digit, are skipped.
                    if (!string.IsNullOrEmpty(text) && char.IsLetter(text[0])) {
                        // Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c".
                        // A line without '=' stores an empty value. Nothing is trimmed, so "a = b"
                        // gives key "a " and value " b".
                        string[] parts = text.Split(new[] { '=' }, 2);

                        if (parts.Length == 1)
                            values[parts[0]] = string.Empty;
                        else values[parts[0]] = parts[1];
                    }
                }
            }
        }

        public void Write(string path) {
            string dir = Path.GetDirectoryName(path);
            // A bare file name has an empty directory name, so no folder is created for it.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            
            // false overwrites any existing file rather than appending.
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8)) {
                // A dictionary's Keys and Values enumerate in the same order, so pairing them by
                // index keeps each key with its own value.
                for (int i = 0; i < values.Keys.Count; i++) {
                    string k = values.Keys.ElementAt(i);
                    string v = values.Values.ElementAt(i);

                    sw.WriteLine("{0}={1}", k, v);
                }
                sw.Flush();
            }
        }
    }
}
