/*
 * Exception that CheckOK throws for reply status 1 and that SimplePacketChannel.Query catches to
 * resend after a one-second pause. Its four constructors follow the usual pattern for a
 * serializable exception.
 */
using System;
using System.Runtime.Serialization;

namespace SOLRENEX.Hardware.SimplePacket
{
    [Serializable]
    class WaitException : Exception
    {
        public WaitException()
        {
        }

        public WaitException(string message) : base(message)
        {
        }

        public WaitException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected WaitException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
