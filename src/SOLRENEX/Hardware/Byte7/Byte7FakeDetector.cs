using System;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// Gives a started channel to the fake Byte7 boards (lights at the given addresses)
    /// </summary>
    public class Byte7FakeDetector : IDetector<Command>
    {
        private int[] lights;

        public Byte7FakeDetector(params int[] lights)
        {
            this.lights = lights;
        }

        public IChannel<Command> Find()
        {
            // Uses the same channel settings as Byte7SerialDetector, and unlike it this Find never
            // returns null.
            var channel = new Channel<Command, Byte7Processor>(new Byte7FakeTransport(lights), 256);
            channel.Timeout = TimeSpan.FromMilliseconds(200);
            channel.Start();
            // Returns only once the channel is READY, so the caller can query it at once.
            channel.WaitForState(ModuleState.READY);
            return channel;
        }
    }
}
