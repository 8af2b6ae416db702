/*
 * Exception whose message is built with string.Format from a format string and arguments.
 */
using System;

namespace SOLRENEX.ServiceModel
{
	public class ModuleException : Exception
	{
		public ModuleException(string format, params object[] args)
			:
			base(string.Format(format, args))
		{
		}
	}
}
