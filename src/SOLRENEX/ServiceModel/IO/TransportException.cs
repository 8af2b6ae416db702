/*
 * Raised by transports when a send fails, keeping the cause as the inner exception.
 */
using System;

namespace SOLRENEX.ServiceModel.IO
{
	public class TransportException : Exception
	{
		public TransportException(string message, Exception inner = null) : base(message, inner)
		{
		}
	}
}
