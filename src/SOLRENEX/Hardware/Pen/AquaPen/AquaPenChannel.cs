/*
 * Gives an AquaPen typed access to its two-letter device commands over the inherited
 * DeviceChannel. Each method builds the matching command object, sends it through Query, and
 * either casts Answer[0] to the expected type or returns the raw reply bytes; a different answer
 * type makes the cast throw. PingDevice checks the device identity from the WH reply, mirrors the
 * busy flag into the Busy property, and reads the version once.
 */
using SOLRENEX.Hardware.Common;
using SOLRENEX.Hardware.Pen.FluorPen;
using SOLRENEX.ServiceModel;
using System;

namespace SOLRENEX.Hardware.Pen.AquaPen {
  public class AquaPenChannel: DeviceChannel<Command> {
    /// <summary>
    /// Starts false and changes only when PingDevice runs.
    /// </summary>
    public Prop<bool> Busy { get; private set; }
    /// <summary>
    /// Null until the first PingDevice call that gets a non-empty VE reply.
    /// </summary>
    public string Version { get; protected set; }
    public AquaPenChannel(PenDetector detector) : base(detector) {
      Busy = new Prop<bool>("Busy", false);
    }
    public string WH() {
      CommandWH cmd = new CommandWH();
      return (string)Query(cmd).Answer[0];
    }
    public string VE() {
      CommandVE cmd = new CommandVE();
      return (string)Query(cmd).Answer[0];
    }
    public byte[] MR(int from, int to) {
      CommandMR cmd = new CommandMR(from, to);
      return (byte[])Query(cmd).Answer[0];
    }
    public byte[] DI() {
      CommandDI cmd = new CommandDI();
      return (byte[])Query(cmd).Answer[0];
    }
    public void ME() {
      CommandME cmd = new CommandME();
      Query(cmd);
    }
    public int MS() {
      CommandMS cmd = new CommandMS();
      return (int)Query(cmd).Answer[0];
    }
    public int MC() {
      CommandMC cmd = new CommandMC();
      return (int)Query(cmd).Answer[0];
    }
    public int ML() {
      CommandML cmd = new CommandML();
      return (int)Query(cmd).Answer[0];
    }
    public Protocol[] GP() {
      CommandGP cmd = new CommandGP();
      return (Protocol[])Query(cmd).Answer[0];
    }
    public void RP(Protocol protocol) {
      CommandRP cmd = new CommandRP(protocol);
      Query(cmd);
    }
    /// <summary>
    /// Returns RawData instead of a parsed Answer; waitTime is handed to the command unchanged.
    /// </summary>
    public byte[] RPWithData(Protocol protocol, TimeSpan waitTime){
      var cmd = new CommandRPWithData(protocol,waitTime);
      return Query(cmd).RawData;
    }
    public byte[] Ft() {
      var cmd = new CommandFt();
      return Query(cmd).RawData;
    }
    public byte[] Qy() {
      var cmd = new CommandQy();
      return Query(cmd).RawData;
    }
    /// <summary>
    /// Lowercases the WH reply so both checks ignore case; a reply such as "AquaPen -Busy" passes
    /// the name check and sets Busy to true.
    /// </summary>
    protected override void PingDevice() {
      string name = WH().ToLower();
      // Any reply without "aquapen" throws, so a device with a different name fails the ping.
      if (name.IndexOf("aquapen") < 0) throw new Exception("Wrong name");
      var busy = name.IndexOf("busy") >= 0;
      Busy.Set(busy);
      // VE is queried only while Version is empty, so later pings cost a single WH exchange.
      if (string.IsNullOrEmpty(Version)) {
        Version = VE();
      }
    }
  }

}
