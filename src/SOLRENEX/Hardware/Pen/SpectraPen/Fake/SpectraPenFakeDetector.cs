/*
 * Detector that builds a command channel over SpectraPenFakeTransport instead of a serial port.
 */
using System;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Pen.SpectraPen.Fake
{
    public class SpectraPenFakeDetector : PenDetector
    {
        private String fakePath;

        public SpectraPenFakeDetector(String fakePath)
        {
            this.fakePath = fakePath;
        }

        public override IChannel<Command> Find()
        {
            // Uses the same channel and processor types as the serial detector, so commands run
            // here exactly as they would on a real pen.
            var channel = new Channel<Command, PenProcessor>(new SpectraPenFakeTransport(fakePath), 256);
            channel.Start();
            // Blocks until the channel is Ready. No timeout is given here.
            channel.WaitForState(ModuleState.Ready);
            return channel;
        }
    }
}
