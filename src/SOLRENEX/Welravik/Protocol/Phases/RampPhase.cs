/*
 * Moves a value linearly from StartValue to EndValue over the duration. It emits a rounded
 * SettingEvent every Step, plus a closing event carrying exactly EndValue at the end.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SOLRENEX.Welravik.Protocol.Phases
{
    public class RampPhase : IPhaseObject
    {
        public const string PhaseID = "ramp";
        public int StartValue { get; set; }
        public int EndValue { get; set; }        
        TimeSpan duration;

        public TimeSpan Step = new TimeSpan(0, 0, 1);

        public RampPhase()
        {
            this.StartValue = 0;
            this.EndValue = 0;
        }

        public RampPhase(int start, int end, TimeSpan duration)
        {
            this.StartValue = start;
            this.EndValue = end;
            this.duration = duration;
        }

        public TimeSpan GetDuration()
        {
            return duration;
        }

        public void SetDuration(TimeSpan duration)
        {
            this.duration = duration;
        }

        public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
        {
            var list = new System.Collections.Generic.List<TimeEvent>();

            // A zero step would never advance time, so it falls back to five seconds, not the
            // one-second default.
            if (this.Step.Ticks == 0)
            {
                this.Step = new TimeSpan(0, 0, 5);
            }

            // For start 0, end 100, 10 seconds and a 1-second step: at 3 s the ratio is 0.3 and
            // the value 30, events run from 0 to 9 s, and then 100 comes at 10 s. A zero duration
            // skips the loop, so only the end event is produced.
            for (DateTime time = start; time < start+duration; time += this.Step)
            {
                var span = time - start;
                double phaseRatio = (double)span.Ticks/ this.duration.Ticks;
                // Math.Round uses banker's rounding by default, so 2.5 rounds to 2.
                var val = (int)Math.Round(StartValue + (EndValue - StartValue) * phaseRatio);
                var v = new SettingEvent(time, val, var);
                list.Add(v);
            }
            var end = new SettingEvent(start + this.duration, this.EndValue, var);
            list.Add(end);
            return list.ToArray();
        }

        #region IPhaseObject member
        public JObject ToJSON()
        {
            var o = new JObject();
            o.Add("type", PhaseID);
            o.Add("start", StartValue);
            o.Add("end", EndValue);
            o.Add("duration", duration.ToString());
            o.Add("step", this.Step.ToString());
            return o;
        }

        public void ReadFrom(JToken o)
        {
            StartValue = (int)o["start"];
            EndValue = (int)o["end"];
            duration = TimeSpan.Parse((string)o["duration"]);
            this.Step = TimeSpan.Parse((string)o["step"]);
        }

        public int GetFirst()
        {
            return StartValue;
        }

        public int GetLast()
        {
            return EndValue;
        }
        #endregion        
    }
}
