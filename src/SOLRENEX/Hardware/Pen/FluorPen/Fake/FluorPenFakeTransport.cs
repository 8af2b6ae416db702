/*
 * Simulates a FluorPen behind the transport interface so the pen code can run with no hardware.
 * Bytes passed to Send collect in an input buffer; a two-letter id picks a SimCommand, whose
 * Execute reads input and writes its reply into an output buffer that is handed to OnReceive
 * subscribers. A command stays current across Send calls until it reports done, so multi-step
 * exchanges such as MR can read later acknowledgements. The commands share one PenMemory: RP
 * appends measurement records, MR reads them back in checksummed blocks, ME erases it, and MS, MC
 * and ML report its sizes. DI and GP replies are read from files in the fake directory.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SOLRENEX.Hardware.Pen.FluorPen;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;

namespace SOLRENEX.Hardware.Pen.FluorPen.Fake {
  public class FluorPenFakeTransport : Module, ITransport {

    private const int MEMORY_RANGE = 65536;
    private const int BUFFER_SIZE = 4096;
    /// <summary>
    /// Appended to the WH name, so a busy fake answers "FluorPen -Busy".
    /// </summary>
    private const string IS_BUSY = " -Busy";
    private const string NOT_BUSY = "";

    private PenMemory memory = new PenMemory(MEMORY_RANGE);
    /// <summary>
    /// The command still in progress; null means the next bytes must begin with a new command id.
    /// </summary>
    private SimCommand cmd = null;
    private Random rand = new Random();
    private readonly string fakeDirectory;
    private ByteBuffer outputBuffer = new ByteBuffer(BUFFER_SIZE);
    private ByteBuffer inputBuffer = new ByteBuffer(BUFFER_SIZE);
    private string busy = string.Empty;

    public FluorPenFakeTransport(string FakeDirectory) {
      fakeDirectory = FakeDirectory;
    }

    /// <summary>
    /// Everything runs under the input buffer lock, so concurrent Send calls cannot interleave
    /// command parsing.
    /// </summary>
    public void Send(byte[] data) {
      lock (inputBuffer) {
        inputBuffer.Put(data);
        // Flip switches the buffer to reading; the Compact calls below keep unread bytes for the
        // next Send.
        inputBuffer.Flip();
        // Fewer than two bytes cannot hold a command id, so they wait for a later Send.
        if (cmd == null && inputBuffer.Remaining >= 2) {
          var cmdId = SimCommand.ReadCommand(inputBuffer);
          if (cmdId == null) throw new SimException("Unknown command");
          switch (cmdId) {
            case "WH": cmd = new SimWH(FluorPenConst.NAME + busy); break;
            case "VE": cmd = new SimVE(FluorPenConst.VERSION); break;
            case "DI": cmd = new SimDI(Path.Combine(fakeDirectory,"DI")); break;
            case "MR": cmd = new SimMR(memory); break;
            case "ME": cmd = new SimME(memory); break;
            case "MS": cmd = new SimMS(memory); break;
            case "MC": cmd = new SimMC(memory); break;
            case "ML": cmd = new SimML(memory); break;
            case "GP": cmd = new SimGP(Path.Combine(fakeDirectory,"GP")); break;
            case "RP": {
                // RP reads one subtype letter and then drops the following byte before choosing
                // the record type.
                char commandType = (char)inputBuffer.ReadByte();  inputBuffer.ReadByte();
                // Only 'Q' and 'F' select a command; any other letter leaves cmd null and no reply
                // is sent.
                switch (commandType) {
                  case 'Q': {
                      // rand.Next(0,2) yields 0 or 1, so the short and long record formats are
                      // picked about equally often.
                      if ((rand.Next(0,2)%2) == 0)
                        cmd = new SimRPQ(memory);
                      else
                        cmd = new SimRPQLong(memory);
                    } break;
                  case 'F': {
                      if ((rand.Next(0,2)%2) == 0)
                        cmd = new SimRPF(memory);
                      else
                        cmd = new SimRPFLong(memory);
                    }
                    break;
                }
              }
              break;
            case "DS": cmd = new SimDS(); break;
            default: throw new SimException("Unknown command");
          }
        }
        if (cmd == null) { inputBuffer.Compact(); return; }
        // A new command runs in the same Send that identified it, so single-step commands reply at
        // once.
        cmd.Execute(inputBuffer, outputBuffer);
        // Clearing cmd only when done keeps MR current across the OK or ER acknowledgements that
        // follow.
        if (cmd.IsDone()) {
          cmd = null;
        }
        inputBuffer.Compact();
        // Pos is nonzero only when a reply was written, so commands such as ME and DS raise no
        // OnReceive.
        if (outputBuffer.Pos != 0) Invoke();
      }
    }

    public event TransportReceiveHandler OnReceive;

    /// <summary>
    /// SetState runs on a thread-pool task, so the caller returns before the state actually
    /// changes.
    /// </summary>
    public void SetErrorState() {
      Task.Factory.StartNew(() => { SetState(ModuleState.ERROR); });
    }

    public void ResetState() {
      Task.Factory.StartNew(() => { SetState(ModuleState.READY); });
    }

    public void SetBusy(bool Busy) {
      busy = (Busy ? IS_BUSY : NOT_BUSY);
    }

    /// <summary>
    /// Flips the output for reading, lets subscribers consume it, then compacts so bytes they did
    /// not read are kept.
    /// </summary>
    protected void Invoke() {
      outputBuffer.Flip();
      if (OnReceive != null) OnReceive(this, outputBuffer);
      outputBuffer.Compact();
    }

    /// <summary>
    /// Consumes the remaining input and sends no reply.
    /// </summary>
    private class SimDS: SimCommand {
      public SimDS() : base() { }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        SimCommand.ReadCommand(inputBuffer);
        SimCommand.ReadToEnd(inputBuffer);
        done = true;
      }
    }

    /// <summary>
    /// Appends a time record followed by a quick record: two 16-bit values randomized around the
    /// constants and two fixed ones; for example FO_FLASH 2000 plus Next(-500,500) gives a value
    /// from 1500 to 2499, since the upper bound is exclusive.
    /// </summary>
    private class SimRPQ: SimRPF {
      private Random rand = new Random();
      public SimRPQ(PenMemory memory): base(memory) {}
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        memory.Write(FluorPenConst.ID_TIME);
        memory.Write(DateTime.Now);
        memory.Write(FluorPenConst.ID_QY);
        memory.Write((ushort)(FluorPenConst.FO_FLASH + rand.Next(FluorPenConst.FO_FLASH_RANGE_MIN, FluorPenConst.FO_FLASH_RANGE_MAX)));
        memory.Write((ushort)(FluorPenConst.FO_BCKG + rand.Next(FluorPenConst.FO_BCKG_RANGE_MIN, FluorPenConst.FO_BCKG_RANGE_MAX)));
        memory.Write(FluorPenConst.FM_FLASH);
        memory.Write(FluorPenConst.FM_BCKG);
        outputBuffer.PutText("OK");
        done = true;
      }
    }

    /// <summary>
    /// Same layout as SimRPQ but tagged ID_QY_LONG, with all four values written as 32-bit uint.
    /// </summary>
    private class SimRPQLong: SimRPQ {
      private Random rand = new Random();
      public SimRPQLong(PenMemory memory): base(memory) {}
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        memory.Write(FluorPenConst.ID_TIME);
        memory.Write(DateTime.Now);
        memory.Write(FluorPenConst.ID_QY_LONG);
        memory.Write((uint)(FluorPenConst.FO_FLASH + rand.Next(FluorPenConst.FO_FLASH_RANGE_MIN, FluorPenConst.FO_FLASH_RANGE_MAX)));
        memory.Write((uint)(FluorPenConst.FO_BCKG + rand.Next(FluorPenConst.FO_BCKG_RANGE_MIN, FluorPenConst.FO_BCKG_RANGE_MAX)));
        memory.Write((uint)FluorPenConst.FM_FLASH);
        memory.Write((uint)FluorPenConst.FM_BCKG);

        outputBuffer.PutText("OK");
        done = true;
      }
    }

    /// <summary>
    /// Appends a time record and a short record holding two randomized 16-bit values, with no fixed
    /// values after them.
    /// </summary>
    private class SimRPF: SimCommand {
      protected PenMemory memory;
      private Random rand = new Random();
      public SimRPF(PenMemory memory): base() {
        this.memory = memory;
      }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        memory.Write(FluorPenConst.ID_TIME);
        memory.Write(DateTime.Now);
        memory.Write(FluorPenConst.ID_FT);
        memory.Write((ushort)(FluorPenConst.FO_FLASH + rand.Next(FluorPenConst.FO_FLASH_RANGE_MIN, FluorPenConst.FO_FLASH_RANGE_MAX)));
        memory.Write((ushort)(FluorPenConst.FO_BCKG + rand.Next(FluorPenConst.FO_BCKG_RANGE_MIN, FluorPenConst.FO_BCKG_RANGE_MAX)));
        outputBuffer.PutText("OK");
        done = true;
      }
    }

    /// <summary>
    /// Long counterpart of SimRPF, with the two values written as uint under ID_FT_LONG.
    /// </summary>
    private class SimRPFLong: SimCommand {
      protected PenMemory memory;
      private Random rand = new Random();
      public SimRPFLong(PenMemory memory): base() {
        this.memory = memory;
      }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        memory.Write(FluorPenConst.ID_TIME);
        memory.Write(DateTime.Now);
        memory.Write(FluorPenConst.ID_FT_LONG);
        memory.Write((uint)(FluorPenConst.FO_FLASH + rand.Next(FluorPenConst.FO_FLASH_RANGE_MIN, FluorPenConst.FO_FLASH_RANGE_MAX)));
        memory.Write((uint)(FluorPenConst.FO_BCKG + rand.Next(FluorPenConst.FO_BCKG_RANGE_MIN, FluorPenConst.FO_BCKG_RANGE_MAX)));

        outputBuffer.PutText("OK");
        done = true;
      }
    }

    /// <summary>
    /// Replies with the GP file's bytes exactly as DI does, reusing its file reader.
    /// </summary>
    private class SimGP: SimDI {
      public SimGP(string path): base(path) { }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        outputBuffer.Put(readFromFile());
        done = true;
      }
    }

    /// <summary>
    /// Captures the last address when the command is created, then sends it as decimal text ending
    /// in a zero byte.
    /// </summary>
    private class SimML: SimCommand {
      private int lastAddress;
      public SimML(PenMemory memory): base() {
        lastAddress = memory.LastAddress;
      }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        outputBuffer.PutText(lastAddress.ToString());
        outputBuffer.Put((byte)0);
        done = true;
      }
    }

    private class SimMS: SimCommand {
      private int memorySize;
      public SimMS(PenMemory memory): base() {
        memorySize = memory.MemorySize;
      }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        outputBuffer.PutText(memorySize.ToString());
        outputBuffer.Put((byte)0);
        done = true;
      }
    }

    private class SimMC: SimCommand {
      private int freeMemory;
      public SimMC(PenMemory memory): base() {
        // Free space is size minus last address; a size of 65536 with last address 100 reports
        // 64436.
        freeMemory = memory.MemorySize - memory.LastAddress;
      }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        outputBuffer.PutText(freeMemory.ToString());
        outputBuffer.Put((byte)0);
        done = true;
      }
    }

    private class SimME: SimCommand {
      /// <summary>
      /// The erase happens in the constructor, so memory is cleared as soon as ME is recognised;
      /// Execute sends no reply.
      /// </summary>
      public SimME(PenMemory memory): base() {
        memory.Erase();
      }
      public override void Execute(SOLRENEX.ServiceModel.IO.ByteBuffer inputBuffer, SOLRENEX.ServiceModel.IO.ByteBuffer outputBuffer) {
        done = true;
      }
    }

    private class SimWH: SimCommand {
      protected string deviceName;
      public SimWH(string deviceName) { this.deviceName = deviceName; }
      public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer) {
        outputBuffer.PutText(deviceName);
        outputBuffer.Put((byte)0);
        done = true;
      }
    }

    private class SimDI: SimCommand {
      protected readonly string filePath;
      public SimDI(string path) {
        filePath = path;
      }
      public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer) {
        outputBuffer.Put(readFromFile());
        done = true;
      }

      protected byte[] readFromFile() {
        // The exception leaves Execute and then Send, so a missing data file reaches the code that
        // called Send.
        if (!File.Exists(filePath)) throw new SimException("File with data does not exist in current location");
        return File.ReadAllBytes(filePath);
      }
    }

    private class SimVE: SimCommand {
      protected string version;
      public SimVE(string version) { this.version = version; }
      public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer) {
        outputBuffer.PutText(version);
        outputBuffer.Put((byte)0);
        done = true;
      }
    }

    /// <summary>
    /// Serves a memory range in blocks: the first Execute parses "from:to" and sends the first
    /// block, and each later OK sends the next block while ER ends the read. For from 0 and to 600
    /// it sends 256, 256 and 88 bytes, each followed by a checksum byte, and it ends on the fourth
    /// OK, which finds length at 0.
    /// </summary>
    private class SimMR: SimCommand {

      private enum State { PARAM, DATA };
      /// <summary>
      /// Defaults to PARAM, so the first Execute parses the range.
      /// </summary>
      private State state;
      private int from;
      private int to;
      private int length;
      private PenMemory memory;

      public SimMR(PenMemory memory): base() {
        this.memory = memory;
      }

      public override void Execute(ByteBuffer inputBuffer, ByteBuffer outputBuffer) {
        switch (state) {
          case State.PARAM: {
              from = ReadFrom(inputBuffer);
              to = ReadTo(inputBuffer);
              length = to - from;
              // The range must be non-empty and no longer than the memory size.
              if (length <= 0) throw new SimException(string.Format("Wrong MR interval (<{0};{1}>)", from, to));
              if (length > memory.MemorySize) throw new SimException("Wrong MR interval (Out of range)");
              state = State.DATA;
            }
            break;
          case State.DATA: {
              var text = SimCommand.ReadCommand(inputBuffer);
              if (text == "ER") {
                done = true;
                return;
              }
              // Anything other than OK or ER in the DATA state throws.
              if (text != "OK") throw new SimException("Awaiting value is OK");
            }
            break;
        }
        done = length == 0;
        if (!done) {
          var n = Math.Min(256, length);
          var arr = new byte[n + 1];
          Array.Copy(memory.Memory, from, arr, 0, n);
          var crc = ComputeCRC(arr);
          arr[n] = crc;
          outputBuffer.Put(arr);
          length -= n;
          from += n;
        }
      }

      /// <summary>
      /// Sums every byte except the last, wrapping at 256, and returns the value that makes all
      /// bytes including the checksum sum to 0 modulo 256; data 10 and 20 sum to 30, giving 226. A
      /// sum of 0 gives 256, which the byte cast turns into 0.
      /// </summary>
      private byte ComputeCRC(byte[] data) {
        int N = data.Length - 1;
        byte sum = 0;
        for (int i = 0; i < N; i++) sum += data[i];
        return (byte)(256 - sum);
      }

      /// <summary>
      /// Collects characters until a zero byte and parses them as an int; empty or non-numeric text
      /// makes int.Parse throw.
      /// </summary>
      private int ReadTo(ByteBuffer inputBuffer) {
        string number = string.Empty;
        byte ch;
        while ((ch = inputBuffer.ReadByte()) != 0) {
          number += ((char)ch).ToString();
        }
        return int.Parse(number);
      }

      /// <summary>
      /// Stops at ':' or at a zero byte, so input "100:356" followed by a zero byte gives 100 here
      /// and 356 from ReadTo.
      /// </summary>
      private int ReadFrom(ByteBuffer inputBuffer) {
        string number = string.Empty;
        byte ch;
        while ((ch = inputBuffer.ReadByte()) != 0) {
          if (ch == (byte)':') break;
          number += ((char)ch).ToString();
        }
        return int.Parse(number);
      }
    }

  }

  public class FluorPenConst {


    /// <summary>
    /// Resolves to Pen/FluorPen/Fake under the directory of the executing assembly.
    /// </summary>
    public static string FAKE_DIRECTORY = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Pen", "FluorPen", "Fake"));

    public const byte ID_TIME = 0;
    public const byte ID_QY = 1;
    public const byte ID_QY_LONG = 12;
    public const byte ID_FT = 4;
    public const byte ID_FT_LONG = 11;
    /// <summary>
    /// The FO values are base levels that the fake measurements shift by a random amount drawn from
    /// the RANGE bounds.
    /// </summary>
    public const ushort FO_FLASH = 2000;
    public const int FO_FLASH_RANGE_MAX = 500;      // pm
    public const int FO_FLASH_RANGE_MIN = -500;      // pm
    public const ushort FM_FLASH = 4000;
    public const ushort FO_BCKG = 1000;
    public const int FO_BCKG_RANGE_MAX = 500;      // pm
    public const int FO_BCKG_RANGE_MIN = -500;      // pm
    public const ushort FM_BCKG = 1000;
    /// <summary>
    /// VERSION is the fake's VE reply, and NAME plus the busy suffix is its WH reply.
    /// </summary>
    public const string VERSION = "2.2.1.1";
    public const string NAME = "FluorPen";
  }
}
