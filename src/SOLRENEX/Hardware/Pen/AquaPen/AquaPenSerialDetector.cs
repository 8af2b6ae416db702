/*
 * Probes one serial port for an AquaPen at 19200 baud: it starts a channel, waits up to half a
 * second for READY, sends WH and checks the reply for "aquapen" in any case. A matching port
 * returns the still-running channel; on a mismatch or any exception the channel is stopped and
 * null is returned. Port selection comes from the FluorPenSerialDetector base.
 */
using SOLRENEX.Hardware.Pen.FluorPen;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Utils.Loggers;
using System;
using System.IO.Ports;
namespace SOLRENEX.Hardware.Pen.AquaPen {

  public class AquaPenSerialDetector: FluorPenSerialDetector {
    public AquaPenSerialDetector(): base() { }
    public AquaPenSerialDetector(string port, bool checkOtherPorts): base(port, checkOtherPorts) { }

    protected override Channel<Command, PenProcessor> Find(string port) {
      // The shared lock makes concurrent Find calls on this detector run one at a time, so only
      // one probe channel is open at once.
      lock (locker) {
        logger.Debug("Test port:{0}", port);
        var result = new Channel<Command, PenProcessor>(new SerialTransport(port, 19200), 256);
        try {
          result.Start();
          result.WaitForState(ModuleState.READY, TimeSpan.FromSeconds(0.5));
          logger.Debug(result.Transport.Name);
          // A reply that is not a string throws on the cast, and the catch below treats that as no
          // AquaPen.
          var reply = result.Query(new CommandWH()).Answer[0];
          if (((string)reply).ToLower().IndexOf("aquapen") >= 0) {
            return result;
          }
        } catch (Exception e) {
          // Failures such as timeouts are logged only at debug level and end up as a null result.
          logger.Debug(e.Message);
        }
        // Reached after both a name mismatch and an exception, so every rejected channel is
        // stopped and awaited before returning.
        result.Stop();
        result.WaitForState(ModuleState.STOPPED);
        return null;
      }
    }
    static ILogger logger = Logger.GetLogger<AquaPenSerialDetector>();
  }
}
