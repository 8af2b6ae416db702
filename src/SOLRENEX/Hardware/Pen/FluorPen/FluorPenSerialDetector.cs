/*
 * Looks for a FluorPen on the serial ports. It opens a channel on each candidate port, queries WH
 * and keeps the first channel whose reply contains "fluorpen" in any casing. The configured port
 * is tried first, then, if allowed, every other port the system lists. Channels that do not match
 * are stopped before the next port is tried.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using SOLRENEX;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Pen.FluorPen
{
    using Pen;
    public class FluorPenSerialDetector : PenDetector
    {
        private static ILogger logger = Logger.GetLogger<FluorPenSerialDetector>();

        private string port;
        protected object locker = new object();
        /// <summary>
        /// The parameterless constructor leaves port null and this flag true, so it scans every
        /// listed port.
        /// </summary>
        private bool checkOtherPorts = true;
        
        public FluorPenSerialDetector()
        {
        }

        public FluorPenSerialDetector(string port, bool checkOtherPorts)
        {
            this.port = port;
            this.checkOtherPorts = checkOtherPorts;
        }

        public override IChannel<Command> Find()
        {
            var ports = new List<string>();
            if(checkOtherPorts)
            {
                ports.AddRange(SerialPort.GetPortNames());
            }

            // Remove followed by Insert puts the preferred port first without a duplicate. With
            // checkOtherPorts false, that port is the only candidate. With no port and no scanning
            // the list is empty, and Find returns null.
            if (!string.IsNullOrEmpty(port))
            {
                ports.Remove(port);
                ports.Insert(0, port);
            }

            foreach (string p in ports)
            {
                var channel = Find(p);
                if(channel != null)
                {
                    return channel;
                }
            }
            return null;
        }

        protected virtual Channel<Command, PenProcessor> Find(string port)
        {
            lock( locker )
            {
                logger.Debug("Test port:{0}", port);

                var channel = new Channel<Command, PenProcessor>( new SerialTransport(port, 19200), 256);
                // Any failure, such as not reaching READY within half a second, a query timeout or
                // a non-string answer, is logged at debug level and treated as no pen.
                try
                {
                    channel.Start();
                    channel.WaitForState(ModuleState.READY, TimeSpan.FromSeconds(0.5));
                    logger.Debug(channel.Transport.Name);

                    if (((string)channel.Query(new CommandWH()).Answer[0]).ToLower().IndexOf("fluorpen") >= 0)
                    {
                        logger.Debug("Fluorpen found");
                        return channel;
                    }
                }
                catch (Exception e)
                {
                    logger.Debug(e.Message);
                }

                // Stopping the channel and waiting for STOPPED releases the port before the caller
                // tries the next one.
                channel.Stop();
                channel.WaitForState(ModuleState.STOPPED);

                return null;
            }
        }
    }
}
