/*
 * An attribute that records a configuration type against the item it is placed on.
 */
using System;

namespace SOLRENEX.Utils
{
	public class XConfigAttribute : Attribute {
		public Type ConfigType;

		public XConfigAttribute(Type configType) {
			ConfigType = configType;
		}
	}
}
