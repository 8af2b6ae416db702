/*
 * Wraps GSM modem operations as command objects: each subclass keeps its arguments from the
 * constructor, and Execute runs one or more static Commands calls over a SerialIO and stores the
 * outcome in the public Answer array. Answer stays null until Execute has returned, so callers
 * read it only afterwards. Every subclass here chains to the parameterless base constructor and so
 * uses the five-second default timeout. EnterPin, SetPinProtection, SetMessageFormat and SendSMS
 * turn exceptions into a false result, while the other commands let exceptions from Commands reach
 * whoever called Execute.
 */
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Utils;
using System;
namespace SOLRENEX.Hardware.Gsm {
  /// <summary>
  /// Base for one modem request; Execute must assign Answer, whose element types depend on the
  /// subclass.
  /// </summary>
  public abstract class Command {
    /// <summary>
    /// Holds a single value for most commands; SendSMS stores two, a success flag and a message.
    /// </summary>
    public object[] Answer;
    public abstract void Execute(SerialIO io);
    /// <summary>
    /// The initializer runs before either constructor body, so the TimeSpan constructor's
    /// assignment replaces the five-second default.
    /// </summary>
    protected TimeSpan timeout = TimeSpan.FromSeconds(5);
    public Command() : base() { }
    public Command(TimeSpan timeout): this() {
      this.timeout = timeout;
    }
  }

  /// <summary>
  /// These exception types are internal to the assembly and are not thrown anywhere in this file.
  /// </summary>
  [Serializable]
  class NoResponseException: Exception {
    public NoResponseException() : base() { }
    public NoResponseException(string message) : base(message) { }
    public NoResponseException(string message, Exception innerException) : base(message, innerException) { }
    /// <summary>
    /// The protected serialization constructor lets runtime serialization rebuild the exception
    /// together with its base Exception data.
    /// </summary>
    protected NoResponseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }
  [Serializable]
  class ResponseException: Exception {
    public ResponseException() : base() { }
    public ResponseException(string message) : base(message) { }
    public ResponseException(string message, Exception innerException) : base(message, innerException) { }
    protected ResponseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }
  [Serializable]
  class GsmException: Exception {
    public GsmException() : base() { }
    public GsmException(string message) : base(message) { }
    public GsmException(string message, Exception innerException) : base(message, innerException) { }
    protected GsmException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }

  public class CommandTestPresent: Command {
    public CommandTestPresent() : base() { }
    public override void Execute(SerialIO io) {
      bool result = Commands.TestPresent(io, timeout);
      Answer = new object[] { result };
    }
  }

  /// <summary>
  /// Answer[0] is a bool; because any exception also becomes false, a rejected PIN and a failed
  /// serial exchange look the same to the caller.
  /// </summary>
  public class CommandEnterPin: Command {
    private int[] pin;
    public CommandEnterPin(int[] pin) : base() {
      this.pin = pin;
    }
    public override void Execute(SerialIO io) {
      // The initial true never survives, because both the try and catch branches assign result.
      bool result = true;
      try {
        result = Commands.EnterPin(io, timeout, pin);
      } catch (Exception) {
        result = false;
      }
      Answer = new object[] { result };
    }
  }

  /// <summary>
  /// Answer[0] is the int status from GetPhoneStatus; SendSMS treats only 0 as available.
  /// </summary>
  public class CommandGetPhoneStatus: Command {
    public CommandGetPhoneStatus() : base() { }
    public override void Execute(SerialIO io) {
      int result = Commands.GetPhoneStatus(io, timeout);
      Answer = new object[] { result };
    }
  }

  public class CommandSetAlertMode: Command {
    private int mode;
    public CommandSetAlertMode(int mode) : base() {
      this.mode = mode;
    }
    public override void Execute(SerialIO io) {
      var result = Commands.SetAlertMode(io, timeout, mode);
      Answer = new object[] { result };
    }
  }

  public class CommandGetAlertModes: Command {
    public CommandGetAlertModes() : base() { }
    public override void Execute(SerialIO io) {
      var reply = Commands.GetAlertModes(io, timeout);
      Answer = new object[] { reply };
    }
  }

  /// <summary>
  /// The code string goes to GetBalance unchanged, and the int it returns is boxed into Answer[0].
  /// </summary>
  public class CommandGetBalance: Command {
    private string code;
    public CommandGetBalance(string code) : base() {
      this.code = code;
    }
    public override void Execute(SerialIO io) {
      int balance = Commands.GetBalance(io, timeout, code);
      Answer = new object[] { balance };
    }
  }

  /// <summary>
  /// SendSMS counts a strength of zero or below as too weak to send.
  /// </summary>
  public class CommandGetSignalStrength: Command {
    public CommandGetSignalStrength() : base() { }
    public override void Execute(SerialIO io) {
      int strength = Commands.GetSignalStrength(io, timeout);
      Answer = new object[] { strength };
    }
  }

  public class CommandGetCapabilities: Command {
    public CommandGetCapabilities() : base() { }
    public override void Execute(SerialIO io) {
      var capabilities = Commands.GetCapabilities(io, timeout);
      Answer = new object[] { capabilities };
    }
  }

  public class CommandSetFactoryDefaults: Command {
    public CommandSetFactoryDefaults() : base() { }
    public override void Execute(SerialIO io) {
      var result = Commands.SetFactoryDefaults(io, timeout);
      Answer = new object[] { result };
    }
  }

  public class CommandSetPinProtection: Command {
    private bool enable;
    private int[] pin;
    public CommandSetPinProtection(int[] pin, bool enable) : base() {
      this.pin = pin;
      this.enable = enable;
    }
    /// <summary>
    /// Exceptions from SetPinProtection are caught and reported as false, like CommandEnterPin.
    /// </summary>
    public override void Execute(SerialIO io) {      
      bool result = true;
      try {
        result = Commands.SetPinProtection(io, timeout, enable, pin);
      } catch (Exception) { 
        result = false;
      }
      Answer = new object[] { result };
    }
  }

  public class CommandGetPinProtection: Command {
    public CommandGetPinProtection() : base() { }
    public override void Execute(SerialIO io) {
      var result = Commands.GetPinProtection(io, timeout);
      Answer = new object[] { result };
    }
  }

  public class CommandGetSimReady: Command {
    public CommandGetSimReady(): base() { }
    public override void Execute(SerialIO io) {
      bool result = Commands.GetSimReady(io, timeout);
      Answer = new object[] { result };
    }
  }

  public class CommandSetMessageFormat: Command {
    private int mode;
    public CommandSetMessageFormat(int mode) : base() {
      this.mode = mode;
    }
    /// <summary>
    /// The mode goes to SetMsgFormat unchanged; any exception is reported as false.
    /// </summary>
    public override void Execute(SerialIO io) {     
      bool result = true;
      try {
        result = Commands.SetMsgFormat(io, timeout, mode);
      } catch (Exception) {  
        result = false;
      }
      Answer = new object[] { result };
    }
  }

  public class CommandSetEcho: Command {
    private bool echo;
    public CommandSetEcho(bool echo) : base() {
      this.echo = echo;
    }
    public override void Execute(SerialIO io) {
      bool result = Commands.SetEcho(io, timeout, echo);
      Answer = new object[] { result };
    }
  }

  /// <summary>
  /// Runs a fixed chain of checks before sending, and the first one that fails stops the chain.
  /// </summary>
  public class CommandSendSMS: Command {
    private string phoneNumber;
    private string subject;
    private string body;
    /// <summary>
    /// Passed to SetMsgFormat before every send, so the format is set again on each call.
    /// </summary>
    private const int msgFormat = 1;
    public CommandSendSMS(string phoneNumber, string subject, string body) : base() {
      this.phoneNumber = phoneNumber;
      this.subject = subject;
      this.body = body;
    }
    public override void Execute(SerialIO io) {
      try {
        // Checks run in order: presence, status, signal, SIM readiness, message format, then the
        // send itself; for example, a status of 3 stops at the second check and the SMS is never
        // attempted.
        if (!Commands.TestPresent(io,timeout))
          throw new Exception("Phone not respond");
        // Any status other than exactly 0 aborts the send.
        if (Commands.GetPhoneStatus(io, timeout) != 0) 
          throw new Exception("Phone not available");
        if (Commands.GetSignalStrength(io, timeout) <= 0)
          throw new Exception("Weak signal");           
        if (!Commands.GetSimReady(io, timeout))          
          throw new Exception("Phone PIN secured");
        if (!Commands.SetMsgFormat(io, timeout, msgFormat))
          throw new Exception("Problem with setting message format");
        if (!Commands.SendSMS(io, timeout, phoneNumber, subject, body))
          throw new Exception("Problem with sending SMS");
        // On success Answer holds true and "OK"; on failure it holds false and the exception
        // message.
        Answer = new object[] { true, "OK" };
      } catch(Exception e) {
        // The catch also handles exceptions thrown inside the Commands calls themselves, so this
        // Execute does not throw.
        Answer = new object[] { false, e.Message };
      }
    }
  }

}
