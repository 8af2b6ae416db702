/*
 * Opens a serial port at 28800 baud, broadcasts a speed code to all boards and retunes the port to
 * match. It returns the ready channel, or null when any step throws. The constructor turns the
 * requested baud rate into that code, and Find multiplies the code by 100 to get the baud rate
 * back. All instances share one lock, so only one Find runs at a time.
 */
using System;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// This serial port detector opens the port and sends the speed setting
    /// to all boards.
    /// </summary>
    public class Byte7SerialDetector : IDetector<Command>
    {
        private static ILogger logger = Logger.GetLogger<Byte7SerialDetector>();
        private static object locker = new object();
        private string port;
        private int speed;

        public Byte7SerialDetector(string port, int speed)
        {
            this.port = port;
            // Only 9600 and 28800 are accepted. The parameter is overwritten with the code, so the
            // field holds 96 or 288, not the baud rate.
            switch (speed)
            {
                case 9600: speed = 96; break;
                case 28800: speed = 288; break;
                default: throw new Exception(string.Format("Byte7 serial port unsoported speed:{0}", speed));
            }
            this.speed = speed;
        }

        public IChannel<Command> Find()
        {
            lock (locker)
            {
                logger.Debug("Test port:{0}", port);
                
                var channel = new Channel<Command, Byte7Processor>(new SerialTransport(port, 28800), 256);
                channel.Timeout = TimeSpan.FromMilliseconds(200);
                try
                {
                    channel.Start();
                    channel.WaitForState(ModuleState.READY, TimeSpan.FromSeconds(0.5));
                    logger.Debug(channel.Transport.Name);
                    channel.Send(new Command(AddressType.ALL, 1, 39, 96, false));
                    (channel.Transport as SerialTransport).Reset(9600);
                    // Boards are always first moved to code 96 and the port to 9600. A second
                    // broadcast follows only for code 288, after which the port is reset to 288 *
                    // 100 = 28800.
                    if (speed != 96)
                    {
                        channel.Send(new Command(AddressType.ALL, 1, 39, speed, false));
                        (channel.Transport as SerialTransport).Reset(speed * 100);
                    }

                    return channel;
                }
                catch (Exception ex)
                {
                    logger.Debug(ex.Message);
                    // The channel is stopped and awaited in STOPPED before null is returned.
                    channel.Stop();
                    channel.WaitForState(ModuleState.STOPPED);
                }
                return null;
            }
        }
    }
}
