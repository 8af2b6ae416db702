using Newtonsoft.Json.Linq;

namespace SOLRENEX.Utils.Extensions {
	public static class StringExtension {
		/// <summary>
		/// string.GetHashCode of the 64-bit .NET Framework: the same value in every process and on every machine
		/// </summary>
		public static int GetUnstableHashCode(this string str) {
			unchecked {
				int hash1 = 5381;
				int hash2 = hash1;
				// Hashing stops at the first NUL, so "ab\0c" and "ab" give the same hash;
				// characters alternate between the two accumulators.
				for (int i = 0; i < str.Length && str[i] != '\0'; i += 2) {
					hash1 = ((hash1 << 5) + hash1) ^ str[i];
					if (i == str.Length - 1 || str[i + 1] == '\0')
						break;
					hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
				}
				return hash1 + (hash2 * 1566083941);
			}
		}

		/// <summary>
		/// def is returned only for an absent key; a key holding JSON null is still converted.
		/// </summary>
		public static T GetValue<T>(this JToken token, string key, T def) {
			var value = token[key];
			return value == null ? def : value.ToObject<T>();
		}
	}
}
