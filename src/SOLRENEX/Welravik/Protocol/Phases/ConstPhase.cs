/*
 * Holds one value for a fixed duration. GetStepList emits a single SettingEvent at the start, and
 * the duration only decides where the following phase begins.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SOLRENEX.Welravik.Protocol.Phases
{
    public class ConstPhase : IPhaseObject
    {
        public const string PhaseID = "const";

        public int Value { get; set; }

        TimeSpan duration;

        /// <summary>
        /// Leaves the duration zero until SetDuration or ReadFrom sets it.
        /// </summary>
        public ConstPhase() {
            this.Value = 0;
        }

        public ConstPhase(int value, TimeSpan duration)
        {
            this.Value = value;
            this.duration = duration;
        }

        public TimeSpan GetDuration()
        {
            return this.duration;
        }

        public void SetDuration(TimeSpan duration)
        {
            this.duration = duration;
        }

        public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
        {
            var setPoint = new SettingEvent(start, this.Value, var);
            return new TimeEvent[] { setPoint };
        }

        #region IPhaseObject member
        public JObject ToJSON()
        {
            var o = new JObject();
            o.Add("type", PhaseID);
            o.Add("value", Value);
            o.Add("duration", duration.ToString());
            return o;
        }

        /// <summary>
        /// Reads the keys that ToJSON writes; the duration is a TimeSpan string such as 00:05:00.
        /// </summary>
        public void ReadFrom(JToken o)
        {
            Value = (int)o["value"];
            duration = TimeSpan.Parse((string)o["duration"]);
        }

        public int GetFirst()
        {
            return Value;
        }

        public int GetLast()
        {
            return Value;
        }
        #endregion
    }
}
