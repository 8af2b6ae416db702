/*
 * Formats a type name as C# source would, recursing into generic arguments: Dictionary`2 of string
 * and int becomes Dictionary<String,Int32>.
 */
using System;
using System.Linq;

namespace SOLRENEX.Utils.Extensions {
	public static class TypeExtension {
		public static string PrettyName(this Type type) {
			if (!type.IsGenericType)
				return type.Name;
			var name = type.Name.Substring(0, type.Name.IndexOf('`'));
			return name + "<" + string.Join(",", type.GetGenericArguments().Select(PrettyName)) + ">";
		}
	}
}
