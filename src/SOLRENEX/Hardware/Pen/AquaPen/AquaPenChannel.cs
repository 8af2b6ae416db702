using SOLRENEX.Hardware.Common;
using SOLRENEX.Hardware.Pen.FluorPen;
using SOLRENEX.ServiceModel;
using System;

namespace SOLRENEX.Hardware.Pen.AquaPen {
  public class AquaPenChannel: DeviceChannel<Command> {
    public Prop<bool> Busy { get; private set; }
    public string Version { get; protected set; }
    public AquaPenChannel(PenDetector detector) : base(detector) {
      Busy = new Prop<bool>("Busy", false);
    }
    public string WH() {
      CommandWH cmd = new CommandWH();
      var channel = Query(cmd);
      return (string)channel.Answer[0];
    }
    public string VE() {
      CommandVE cmd = new CommandVE();
      var channel = Query(cmd);
      return (string)channel.Answer[0];
    }
    public byte[] MR(int from, int to) {
      CommandMR cmd = new CommandMR(from, to);
      var channel = Query(cmd);
      return (byte[])channel.Answer[0];
    }
    public byte[] DI() {
      CommandDI cmd = new CommandDI();
      var channel = Query(cmd);
      return (byte[])channel.Answer[0];
    }
    public void ME() {
      CommandME cmd = new CommandME();
      Query(cmd);
    }
    public int MS() {
      CommandMS cmd = new CommandMS();
      var channel = Query(cmd);
      return (int)channel.Answer[0];
    }
    public int MC() {
      CommandMC cmd = new CommandMC();
      var channel = Query(cmd);
      return (int)channel.Answer[0];
    }
    public int ML() {
      CommandML cmd = new CommandML();
      var channel = Query(cmd);
      return (int)channel.Answer[0];
    }
    public Protocol[] GP() {
      CommandGP cmd = new CommandGP();
      var channel = Query(cmd);
      return (Protocol[])channel.Answer[0];
    }
    public void RP(Protocol protocol) {
      CommandRP cmd = new CommandRP(protocol);
      Query(cmd);
    }
    public byte[] RPWithData(Protocol protocol, TimeSpan waitTime){
      var cmd = new CommandRPWithData(protocol,waitTime);
      var channel = Query(cmd);
      return (byte[])channel.RawData;
    }
    public byte[] Ft() {
      var cmd = new CommandFt();
      var channel = Query(cmd);
      return channel.RawData;
    }
    public byte[] Qy() {
      var cmd = new CommandQy();
      var channel = Query(cmd);
      return channel.RawData;
    }
    protected override void PingDevice() {
      string name = WH().ToLower();
      if (name.IndexOf("aquapen") < 0) throw new Exception("Wrong name");
      var busy = name.IndexOf("busy") >= 0;
      Busy.Set(busy);
      if (string.IsNullOrEmpty(Version)) {
        string version = VE();
        Version = version;
      }
    }
  }

}
