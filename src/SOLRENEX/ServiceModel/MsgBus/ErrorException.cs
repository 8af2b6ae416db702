/*
 * Exception that carries one of the ErrorCode values next to its text, so a failure can be
 * reported as a protocol error.
 */
using System;
using System.Runtime.Remoting.Messaging;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel.MsgBus
{
	public class ErrorException : Exception
	{
		public int Error { get; private set; }

		public ErrorException(int error, string message) : base(message)
		{
			Error = error;
		}

		public ErrorException(int error, string format, params object[] args)
			:this(error, string.Format(format, args))
		{
		}
	}
}
