/*
 * Detector that skips network search and instead returns a channel over SimplePacketFakeTransport,
 * which answers requests from files in the given directory.
 */
using SOLRENEX.Fluorcam.Common;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.SimplePacket.Fluorcam.Fake
{
    public class SimplePacketFakeDetector : IDetector<Packet>
    {
        private static ILogger logger = Logger.GetLogger<SimplePacketFakeDetector>();
        string fakeDirectory;

        public SimplePacketFakeDetector(string fakeDirectory)
        {
            this.fakeDirectory = fakeDirectory;
        }

        /// <summary>
        /// Each call builds and starts a new channel. WaitForState blocks until the channel reports
        /// READY, so the caller gets a channel that is ready to use.
        /// </summary>
        public IChannel<Packet> Find()
        {
            Channel<Packet, SimplePacketProcessor> chn = new Channel<Packet, SimplePacketProcessor>(new SimplePacketFakeTransport(fakeDirectory, "local-fake"),256);
            chn.Start();
            chn.WaitForState(ModuleState.READY);
            return chn;
        }
    }
}
