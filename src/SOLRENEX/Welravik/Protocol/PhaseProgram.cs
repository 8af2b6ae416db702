/*
 * Runs a loaded protocol in real time on its own thread. ReadFrom fills the program with Sections
 * from JSON, and Start launches MainLoop. MainLoop walks the sections in order, repeats the whole
 * list RepeatCount times and hands each section's time-ordered events to Execute. Pacing comes
 * from polling the wall clock once per second. The volatile end flag set by Stop is checked at
 * every wait and loop, so a stop takes effect within about a second.
 */
using SOLRENEX.Welravik.Protocol.Phases;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Welravik.Protocol
{
  public class PhaseProgram : SerialGroupPhase, ITimeObject
  {
    private static readonly ILogger logger = Logger.GetLogger(typeof(PhaseProgram));

    public int RepeatCount { get; set; }
    public string LogicStart { get; set; }
    private Thread ProtocolRun;
    private volatile bool end;
    private volatile bool run;

    public delegate void StartEvent(DateTime logic, DateTime start);
    public event StartEvent OnStart;
    public delegate void EndEvent(ProgramStatus status, string txt);
    public event EndEvent OnEnd;
    public delegate void ProgressEvent(DateTime time);
    public event ProgressEvent OnProgress;
    public bool IsRunning { get { return ProtocolRun != null; } }
    public string Description { get; set; }
    private DateTime STime;
    public PhaseVars Vars { get; private set; }
    public PhaseProgram(PhaseVars vars) : base()
    {
      this.Vars = vars;
      RepeatCount = 1;
      LogicStart = string.Empty;
    }
    public PhaseProgram() : this(null) { }

    /// <summary>
    /// Assumes every child is a Section whose children are Parts with a group set; each variable
    /// name is returned once, in first-seen order.
    /// </summary>
    public List<string> GetAllProtocolVariables()
    {
      List<string> lst = new List<string>();
      foreach (var section in this)
      {
        foreach (var part in (Section)section)
        {
          foreach (var gname in ((Part)part).variable.GetNames())
          {
            if (!lst.Contains(gname))
              lst.Add(gname);
          }
        }
      }
      return lst;
    }

    public JObject ToJSON()
    {
      JObject[] js = GetJObjects();
      return new JObject(
        new JProperty("description", Description),
        new JProperty("repeat", RepeatCount),
        new JProperty("logic", LogicStart),
        new JProperty("sections", new JArray(js))
        );
    }
    public string ToJSONString() { return ToJSON().ToString(); }
    public void ReadFrom(JToken o)
    {
      this.Clear();
      JArray sections = (JArray)o["sections"];
      int count = sections.Count;
      for (int i = 0; i < count; i++)
      {
        Section s = new Section(this.Vars);
        s.ReadFrom(sections[i]);
        this.Add(s);
      }
      // The int cast needs "repeat" to be present; only description gets a fallback.
      this.RepeatCount = (int)o["repeat"];
      this.LogicStart = (string)o["logic"];
      this.Description = o.GetValue<string>("description", string.Empty);
    }

    protected DateTime ActualTime { get { return DateTime.Now; } }
    protected void Sleep(int sec)
    {
      Thread.Sleep(1000 * sec);
    }
    public void Start(DateTime start)
    {

      lock (this)
      {
        // A second Start during a run is ignored; resetting end here lets a program that was
        // stopped earlier be started again.
        if (run) return;
        this.run = true;
        this.end = false;
        ProtocolRun = new Thread(() => { MainLoop(start); });
        ProtocolRun.Start();
      }
    }
    public void Stop()
    {
      logger.Debug("Stop");
      lock (this)
      {
        if (end) return;
        this.end = true;
        this.run = false;
        logger.Debug("Join");
        // Join runs while holding the lock, so a concurrent Start waits until the worker thread
        // has exited.
        var thread = ProtocolRun;
        if (thread != null)
          thread.Join();
      }
    }
    protected void MainLoop(DateTime start)
    {
      STime = DateTime.Now;
      string message = "OK";
      ProgramStatus status = ProgramStatus.Ok;
      TimeSpan ltime;
      DateTime logic = start;
      // When LogicStart parses as a time of day, the logic clock moves to that time on start's
      // date, e.g. start 10:00 with "08:00" gives logic 08:00 that day; otherwise logic equals
      // start.
      if (TimeSpan.TryParse(LogicStart, out ltime))
        logic = new DateTime(start.Year, start.Month, start.Day, ltime.Hours, ltime.Minutes, ltime.Seconds);
      try
      {
        logger.Info("PhaseProgram.START  logic:{0}  start:{1}", logic.ToString(), start.ToString());
        if (ActualTime < start)
        {
          if (OnStart != null)
            OnStart.Invoke(logic, start);
          while (ActualTime < start)
          {
            if (end)
              break;
            if (OnProgress != null)
              OnProgress.Invoke(ActualTime);
            Sleep(1);
          }
        }
        else
        {
          // Starting late: a logic time after start moves back one day, e.g. start 06:00 with
          // "22:00" gives logic 22:00 of the previous day.
          if (logic > start) logic -= TimeSpan.FromDays(1);
          if (OnStart != null)
            OnStart.Invoke(logic, start);
        }
        for (int r = 0; r < RepeatCount; r++)
        {
          if (end)
            break;
          for (int i = 0; i < Count; i++)
          {
            if (end)
              break;
            logger.Debug("repeat:{0} logic:{1}", r, logic.ToString());
            // Each section is scheduled from the running logic time, which then advances by that
            // section's duration, so sections follow one another on one timeline.
            var list = this[i].GetStepList(logic, null);
            Execute(list);
            TimeSpan len = this[i].GetDuration();
            logger.Debug("Duration:{0}", len.ToString());
            logic += len;

          }
        }
        if (end)
        {
          status = ProgramStatus.Stoped;
          message = "User terminate";
        }
      }
      catch (ThreadAbortException) { status = ProgramStatus.Stoped; message = "User terminate"; }
      catch (Exception e)
      {
        logger.Error(e.ToString());
        message = "Exception";
        status = ProgramStatus.Error;
      }
      finally
      {
        logger.Info("PhaseProgram.END status:{0} message:'{1}'", status, message);
        ProtocolRun = null;
        run = false;
        // OnEnd is raised on a pool task after ProtocolRun and run are cleared, so handlers see
        // the program as stopped and Stop's Join does not wait for them.
        Task.Factory.StartNew(() => { if (OnEnd != null) OnEnd.Invoke(status, message); });
      }
    }
    protected void Execute(TimeEvent[] list)
    {

      // Catch-up: events at least one second before now are not replayed one by one. Only the last
      // SettingEvent per variable is applied, and next points past the last such setting. E.g. at
      // 12:00:10 with A=1 at 12:00:00, A=2 at 12:00:05 and B=3 at 12:00:20, A=2 is applied at
      // once, then the loop below waits for B=3.
      Dictionary<IPhaseVar, TimeEvent> dict = new Dictionary<IPhaseVar, TimeEvent>();
      int next = 0;
      for (int i = 0; i < list.Length; i++)
      {
        if (end)
          break;
        if (list[i].time + TimeSpan.FromSeconds(1) > ActualTime)
          break;
        if (list[i] is SettingEvent)
        {
          SettingEvent setting = (SettingEvent)list[i];
          dict[setting.var] = setting;
          next = i + 1;
        }
      }
      foreach (var item in dict.Values)
      {
        if (end)
          break;
        var si = item as SettingEvent;
        logger.Debug("Last known {0}", si.ToString());
        si.Execute();
      }

      for (int j = next; j < list.Length; j++)
      {
        if (end)
          break;
        var ev = list[j];
        // Waits in one-second steps, so an event can fire up to about a second after its time.
        while (ActualTime < ev.time)
        {
          if (end)
            break;
          if (OnProgress != null)
            OnProgress.Invoke(this.ActualTime);
          Sleep(1);
        }
        if (end)
          break;
        if (ev is SettingEvent)
        {
          logger.Debug("Set {0}", ev.ToString());
        }
        ev.Execute();
      }



    }

  }
}
