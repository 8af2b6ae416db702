/*
 * Runs pen commands over a SerialIO built on the channel's transport, one command at a time. Query
 * stores the timeout on the command and lets the command perform its own writes and reads through
 * Execute. It then passes the command to InvokeMessage. The same command object carries its answer
 * back to the caller.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Pen
{
    public class PenProcessor : Processor<Command>
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(PenProcessor));

        private readonly SerialIO io;
        /// <summary>
        /// Guards every exchange, so two threads cannot interleave their bytes on the serial link.
        /// </summary>
        private readonly Object locker = new Object();

        public PenProcessor(ITransport transport)
            : base(transport)
        {
            io = new SerialIO(transport);
        }

        #region Processor<Command> Members

        /// <summary>
        /// Behaves like Query, using the timeout already stored on the command.
        /// </summary>
        public override void Send(Command message)
        {
            Query(message, message.Timeout);
        }

        public override Command Query(Command message, TimeSpan timeout)
        {
            lock(locker)
            try
            {
                // The command reads this timeout while it executes.
                message.Timeout = timeout;
                message.Execute(io);
                InvokeMessage(message);
            }
            catch (Exception ex)
            {
                logger.Warn(ex.Message);
                // Resetting the IO drops any half-read answer bytes so they cannot mix into the
                // next command. The exception is then rethrown to the caller.
                io.Reset();
                throw;
            }
            return message;
        }

        /// <summary>
        /// Query returns the very object it was given, so a query and its answer match only when
        /// they are the same reference.
        /// </summary>
        public override Boolean IsAnswer(Command query, Command answer)
        {
            return (query == answer);
        }

        #endregion
    }
}
