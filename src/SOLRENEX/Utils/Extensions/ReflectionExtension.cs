/*
 * Finds the MethodInfo that a remoting call message names, by name and signature, looking first on
 * T and then on each of its interfaces, and reads an attribute from a method.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace SOLRENEX.Utils.Extensions {
	public static class ReflectionExtension {
		public static MethodInfo GetMethodFrom<T>(IMethodCallMessage msg) {
			var types = msg.MethodSignature as Type[];
			// First throws InvalidOperationException when neither T nor any of its interfaces has
			// a match.
			return new[] { typeof(T) }.Concat(typeof(T).GetInterfaces())
				.Select(t => t.GetMethod(msg.MethodName, types))
				.First(m => m != null);
		}

		public static TAttr GetAttribute<TAttr>(MethodInfo method) where TAttr : Attribute {
			return method.GetCustomAttribute<TAttr>();
		}
	}
}
