/*
 * Exception whose message is built with String.Format from a format string and its arguments.
 */
using System;

namespace SOLRENEX.Hardware.PLC
{
    class PlcException:Exception
    {
        public PlcException(string format, params object[] args)
            : base(String.Format(format, args))
        {
        }
    }
}
