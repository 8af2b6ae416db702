/*
 * Samples a sine wave between Min and Max every Step for the phase duration, using its own Period
 * and PhaseOffset. It closes with an event at the end time carrying the wave's value there.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SOLRENEX.Welravik.Protocol.Phases
{
    public class SinPhase : IPhaseObject
    {
        public const string PhaseID = "sin";
        
        /// <summary>
        /// Defaults are one hour, a 5-second step, a range of 0 to 10, a one-minute period and no
        /// offset.
        /// </summary>
        public SinPhase()
        {
            this.Duration = TimeSpan.FromHours(1);
            this.Step = TimeSpan.FromSeconds(5);
            this.Min = 0;
            this.Max = 10;
            this.Period = TimeSpan.FromMinutes(1);
            this.PhaseOffset = TimeSpan.Zero;
        }

        public SinPhase(TimeSpan step, int min, int max, TimeSpan period, TimeSpan phaseOffset, TimeSpan duration)
        {
            this.Step = step;
            this.Min = min;
            this.Max = max;
            this.Period = period;
            this.PhaseOffset = phaseOffset;
            this.Duration = duration;
        }

        public TimeSpan Step { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public TimeSpan Period { get; set; }
        public TimeSpan PhaseOffset { get; set; }
        /// <summary>
        /// Min 0 and Max 10 give amplitude 5 around a mean of 5; a Max below Min makes the
        /// amplitude negative and flips the wave.
        /// </summary>
        public double Amplitude { get { return (this.Max - this.Min) / 2.0; } }
        public double MeanValue { get { return this.Min + Amplitude; } }
        TimeSpan Duration;

        public TimeSpan GetDuration()
        {
            return this.Duration;
        }

        public void SetDuration(TimeSpan duration)
        {
            this.Duration = duration;
        }

        public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
        {
            // A zero step would never advance time, so it falls back to five seconds.
            if (this.Step.Ticks == 0)
            {
                this.Step = new TimeSpan(0, 0, 5);
            }
            var tepList = new System.Collections.Generic.List<TimeEvent>();
            for (var time = start; time < start + this.Duration; time += this.Step)
            {
                TimeSpan span = time - start;
                // The cast truncates toward zero, so 7.9 becomes 7, unlike the rounding in
                // RampPhase.
                var val = (int)this.GetSinValue(span);
                tepList.Add(new SettingEvent(time, val, var));
            }
            tepList.Add(new SettingEvent(start + Duration, this.GetLast(), var));            
            return tepList.ToArray();
        }

        #region IPhaseObject member
        public JObject ToJSON()
        {
            var o = new JObject();
            o.Add("type", PhaseID);
            o.Add("duration", this.Duration.ToString());
            o.Add("step", this.Step.ToString());
            o.Add("min", this.Min);
            o.Add("max", this.Max);
            o.Add("period", this.Period.ToString());
            o.Add("phaseOffset", this.PhaseOffset.ToString());
            return o;
        }
        
        public void ReadFrom(JToken o)
        {
            this.Duration = TimeSpan.Parse((string)o["duration"]);
            this.Step = TimeSpan.Parse((string)o["step"]);
            this.Min = (int)o["min"];
            this.Max = (int)o["max"];
            this.Period = TimeSpan.Parse((string)o["period"]);
            this.PhaseOffset = TimeSpan.Parse((string)o["phaseOffset"]);  
        }
        #endregion    

        /// <summary>
        /// PhaseOffset shifts time before the sine is taken. With the defaults, t = 15 s gives x =
        /// π/2 and the value 10, and t = 45 s gives 0.
        /// </summary>
        public double GetSinValue(TimeSpan time)
        {
            var x = ((time.TotalSeconds + PhaseOffset.TotalSeconds) / Period.TotalSeconds) * 2 * Math.PI;
            return this.MeanValue + (Amplitude * Math.Sin(x));
        }

        /// <summary>
        /// Value at the start of the phase, truncated like the samples.
        /// </summary>
        public int GetFirst()
        {
            return (int)this.GetSinValue(TimeSpan.Zero);
        }

        public int GetLast()
        {
            return (int)this.GetSinValue(this.Duration);
        }
    }
}
