using System;

namespace SOLRENEX.ServiceModel.MsgBus
{
	/// <summary>
	/// Names the bus service behind an RPC interface
	/// </summary>
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
	public class ServiceKeyAttribute : Attribute
	{
		public string Key { get; private set; }

		/// <summary>
		/// Only one key is allowed per interface or class, because AllowMultiple defaults to false.
		/// </summary>
		public ServiceKeyAttribute(string key)
		{
			Key = key;
		}
	}
}
