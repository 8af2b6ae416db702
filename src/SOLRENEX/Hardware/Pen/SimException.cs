/*
 * Exception type for simulator errors. It has the four standard constructors, including the
 * protected one used by serialization.
 */
using System;
using System.Runtime.Serialization;

namespace SOLRENEX.Hardware.Pen
{
    class SimException : Exception
    {
        public SimException()
        {
        }

        public SimException(string message)
            : base(message)
        {
        }

        public SimException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SimException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
