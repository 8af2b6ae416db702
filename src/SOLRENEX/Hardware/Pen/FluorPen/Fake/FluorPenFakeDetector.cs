/*
 * Supplies a pen channel backed by FluorPenFakeTransport, which reads from fakePath instead of a
 * serial port. Find starts the channel and blocks until it reports READY before returning it.
 */
using SOLRENEX;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Pen.FluorPen.Fake
{
    public class FluorPenFakeDetector : PenDetector
    {
        string fakePath;
        public FluorPenFakeDetector(string fakePath)
        {
            this.fakePath = fakePath;
        }
        public override IChannel<Command> Find()
        {
            var channel = new SOLRENEX.ServiceModel.Channel<Command, PenProcessor>(new FluorPenFakeTransport(fakePath), 256);
            channel.Start();
            channel.WaitForState(ModuleState.READY);
            return channel;
        }
    }
}
