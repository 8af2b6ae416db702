/*
 * Finds a SpectraPen on a serial port. It builds an ordered list of candidate ports and probes
 * them one by one. A probe opens a channel, asks for DI, and reads the serial number from the JSON
 * reply. The first port whose pen matches id, or any pen when id is empty, is returned with its
 * channel still running. Probes share a static lock, so even separate detector instances never
 * probe at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Newtonsoft.Json.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class SpectraPenSerialDetector : PenDetector
    {
        private static readonly ILogger logger = Logger.GetLogger<SpectraPenSerialDetector>();
        private static readonly Object locker = new Object();

        private readonly String id;
        private readonly String port;
        /// <summary>
        /// The single-argument constructor keeps this true, so every system port is scanned.
        /// </summary>
        private readonly bool checkOtherPorts = true;

        public SpectraPenSerialDetector(String id)
        {
            this.id = id;
        }

        public SpectraPenSerialDetector(String id, String port, bool checkOtherPorts)
        {
            this.id = id;
            this.port = port;
            this.checkOtherPorts = checkOtherPorts;
        }

        /// <summary>
        /// The preferred port is moved to the front, or added if the system did not list it. If
        /// checkOtherPorts is false and no port is given, the list is empty and the method returns
        /// null.
        /// </summary>
        public override IChannel<Command> Find()
        {
            var ports = new List<String>();
            if (checkOtherPorts)
            {
                ports.AddRange(SerialPort.GetPortNames());
            }
            if (!String.IsNullOrEmpty(port))
            {
                ports.Remove(port);
                ports.Insert(0, port);
            }

            foreach (var p in ports)
            {
                var result = Find(id, p);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private Channel<Command, PenProcessor> Find(String id, String port)
        {
            lock (locker)
            {
                logger.Debug("Test port:{0}", port);
                // Opens the port at 9600 baud.
                var channel = new Channel<Command, PenProcessor>(new SerialTransport(port, 9600), 256);
                try
                {
                    channel.Start();
                    // A port that does not reach Ready within half a second throws, and the catch
                    // below treats it as a miss.
                    channel.WaitForState(ModuleState.Ready, TimeSpan.FromSeconds(0.5));

                    logger.Debug(channel.Transport.Name);
                    // The DI reply must be JSON with device.serial. A missing key or text that is
                    // not JSON throws and counts as a miss.
                    var serial = (String)JObject.Parse((String)channel.Query(new CommandDI()).Answer[0])["device"]["serial"];
                    // A null or empty id accepts the first pen that answers.
                    if (String.IsNullOrEmpty(id) || serial == id)
                    {
                        return channel;
                    }
                }
                catch (Exception ex)
                {
                    logger.Debug(ex.Message);
                }
                // Every failed or non-matching probe stops its channel and waits for STOPPED
                // before the next port is tried.
                channel.Stop();
                channel.WaitForState(ModuleState.STOPPED);
                return null;
            }
        }
    }
}
