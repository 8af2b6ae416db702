using System;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen
{
    /// <summary>
    /// A pen command: runs its exchange on the serial io and keeps the answer
    /// </summary>
    public abstract class Command
    {
        public object[] Answer { get; protected set; }
        public byte[] RawData { get; protected set; }
        public TimeSpan Timeout { get; set; }

        public Command()
            : this(TimeSpan.FromSeconds(5))
        {
        }

        /// <summary>
        /// The timeout is passed to each read inside Execute, not applied to the whole exchange.
        /// The parameterless constructor uses 5 seconds.
        /// </summary>
        public Command(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        /// <summary>
        /// Implementations fill Answer and/or RawData. Commands with no reply leave both null.
        /// </summary>
        public abstract void Execute(SerialIO io);
    }
}
