/*
 * Helpers for positional payload access and for building replies from a message.
 */
using System;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel.MsgBus
{
	public static class MessageExtension
	{
		public static T GetParam<T>(this Message message, int index)
		{
			if (index < 0 || index >= message.Payload.Length) throw new IndexOutOfRangeException("Param: index out of range");
			// The cast has no type check, so a wrong T throws InvalidCastException.
			return (T)message.Payload[index];
		}

		public static Message Create(this Message message, int error, params object[] args)
		{
			return MessageBuilder.Create(message, error, args);
		}
	}
}
