/*
 * Combines phases in time. SerialGroupPhase runs its members one after another, each starting
 * where the previous one's duration ends. ParalelGroupPhase starts them all together, lasts as
 * long as its longest member and merges their events by time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Welravik.Protocol.Phases
{
    public class SerialGroupPhase: List<ITimeObject>   
    {
        /// <summary>
        /// An empty group has zero duration.
        /// </summary>
        public TimeSpan GetDuration()
        {
            var span = new TimeSpan();
            foreach (var obj in this)
            {
                span += obj.GetDuration();
            }
            return span;
        }

        public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
        {
            var list = new List<TimeEvent>();
            foreach (var obj in this)
            {                
                list.AddRange(obj.GetStepList(start, var));
                start += obj.GetDuration();
            }
            // Repeats the last value at the group's end time so it is held to the end. For
            // example, Const 10 then Const 20, five minutes each from 08:00, gives 10 at 08:00, 20
            // at 08:05 and 20 at 08:10.
            if(list.Count >0 && list.Last() is SettingEvent)
            {
                SettingEvent last = (SettingEvent)list.Last();
                list.Add(new SettingEvent(start, last.value, var));
            }
            return list.ToArray();
        }

        public JObject[] GetJObjects()
        {
            var list = new List<JObject>();
            foreach (var p in this)
            {
                list.Add(p.ToJSON());
            }
            return list.ToArray();
        }
    }

    public class ParalelGroupPhase : List<ITimeObject>
    {
        public TimeSpan GetDuration()
        {
            var span = new TimeSpan();
            foreach (var obj in this)
            {
                if (span < obj.GetDuration())
                {
                    span = obj.GetDuration();
                }
            }
            return span;
        }

        public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
        {
            var list = new List<TimeEvent>();
            foreach (var pt in this)
            {
                list.AddRange(pt.GetStepList(start, var));
            }
            // OrderBy is stable, so events at the same time keep member order.
            return list.OrderBy(a => a.time).ToArray();
        }

        public JObject[] GetJObjects()
        {
            var list = new List<JObject>();
            foreach (var p in this)
            {
                list.Add(p.ToJSON());
            }
            return list.ToArray();
        }
    }
}
