/*
 * Reads a typed argument from a message payload by position. Index and type are checked first, and
 * failures raise ErrorException with INVALID_PARAM_COUNT or INVALID_PARAM_TYPE so they can travel
 * back as protocol error codes. The obsolete Get overloads do the same checks as the GetArgument
 * extension.
 */
using System;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel.MsgBus
{
	public static class Argument
	{
		[Obsolete]
		public static T Get<T>(object[] param, int index)
		{
			// For example, a payload of 2 items with index 2 fails with INVALID_PARAM_COUNT.
			if (param.Length <= index) throw new ErrorException(ErrorCode.INVALID_PARAM_COUNT, "Invalid param count: index out of range");
			if (!(param[index] is T)) throw new ErrorException(ErrorCode.INVALID_PARAM_TYPE,
				string.Format("Invalid param type -> Expected {0}, got {1}", typeof(T), param[index].GetType()));
			return (T)param[index];
		}

		[Obsolete]
		public static T Get<T>(Message pck, int index)
		{
			return Get<T>(pck.Payload, index);
		}

		public static T GetArgument<T>(this Message message, int index)
		{
			if (message.Payload.Length <= index) throw new ErrorException(ErrorCode.INVALID_PARAM_COUNT, "Invalid param count: index out of range");
			if (!(message.Payload[index] is T)) throw new ErrorException(ErrorCode.INVALID_PARAM_TYPE, 
				string.Format("Invalid param type -> Expected {0}, got {1}", typeof(T), message.Payload[index].GetType()));
			return (T)message.Payload[index];
		}
	}
}
