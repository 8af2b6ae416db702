/*
 * Thrown by the PropertyExtension waits when their stop handle is signalled before the awaited
 * value appears.
 */
using System;

namespace SOLRENEX.ServiceModel
{
	public class StopException : Exception
	{
		public StopException()
			: base()
		{
		}
	}
}
