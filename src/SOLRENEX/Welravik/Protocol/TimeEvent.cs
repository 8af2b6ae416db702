/*
 * A timed action. SettingEvent's Execute writes its integer value into its variable, and ToString
 * formats time, variable name and value for logging.
 */
using System;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Protocol
{
  public abstract class TimeEvent
  {
    public DateTime time;
    public abstract void Execute();
    public TimeEvent(DateTime time)
    {
      this.time = time;
    }
  }
  public class SettingEvent : TimeEvent
  {
    public IPhaseVar var { get; private set; }
    public int value { get; private set; }
    /// <summary>
    /// Name reads through var each time, so var must be non-null.
    /// </summary>
    public string Name { get { return var.GetName(); } }
    public SettingEvent(DateTime time, int value, IPhaseVar var)
      : base(time)
    {
      this.var = var;
      this.value = value;
    }
    public override void Execute()
    {
      var.Set(value);
    }
    public override string ToString()
    {
      return string.Format("{0}  {1}:{2}", this.time, Name, value);
    }
  }
}
