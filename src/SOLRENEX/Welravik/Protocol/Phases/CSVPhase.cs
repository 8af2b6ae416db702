/*
 * Replays an imported list of points as a phase. Each ProtocolPoint holds a value and how long
 * that value lasts, and GetStepList turns them into one SettingEvent per point, laid end to end
 * from the start time. The phase length is the sum of the point durations, so SetDuration has no
 * effect. The points round-trip through JSON as [time, value] pairs.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Welravik.Protocol.Phases
{
    public class CSVPhase: IPhaseObject  
    {
        public ProtocolPointCollection ProtocolPoints { get; protected set; }

        public CSVPhase()
        {
            this.ProtocolPoints = new ProtocolPointCollection();
        }

        public CSVPhase(ProtocolPointCollection points)
        {
            this.ProtocolPoints = points;
        }

        public TimeSpan GetDuration()
        {
            return this.ProtocolPoints.GetDuration();
        }

        public void SetDuration(TimeSpan duration)
        {
            //Static value cannot set external duration.
        }

        /// <summary>
        /// Time is a hold length, not a timestamp: points (00:10:00, 20) and (00:05:00, 30)
        /// starting at 08:00 give 20 at 08:00 and 30 at 08:10, for 15 minutes in all.
        /// </summary>
        public TimeEvent[] GetStepList(DateTime start, IPhaseVar var)
        {
            var list = new List<TimeEvent>();
            var beginTime = start;
            foreach (var pt in ProtocolPoints)
            {
                var t = new SettingEvent(beginTime, pt.Value, var);                
                list.Add(t);
                beginTime += pt.Time;                
            }
            return list.ToArray();
        }
        #region IPhaseObject member 
        public const string PhaseID = "csv-import";

        public JObject ToJSON()
        {
            var o = new JObject();
            o.Add("type", PhaseID);
            o.Add("points", this.BuildJsonPoints());
            return o;
        }

        JArray BuildJsonPoints()
        {
            var points = new List<JArray>();
            foreach (var item in this.ProtocolPoints)
            {
                points.Add(new JArray(item.Time.ToString(), item.Value));
            }

            return new JArray(points);
        }

        /// <summary>
        /// Parses into a new collection first, so a bad entry throws before any existing point is
        /// replaced. ReloadPoints then refills the existing instance, so a caller that passed that
        /// collection in sees the new points too.
        /// </summary>
        public void ReadFrom(JToken o)
        {
            var pc = new ProtocolPointCollection();
            var jPoints = (JArray)o["points"];
            for (var i = 0; i < jPoints.Count; i++)
            {
                var item = (JArray)jPoints[i];
                var p = new ProtocolPoint()
                {
                    Time = TimeSpan.Parse((string)item[0]),
                    Value = (int)item[1]
                };
                pc.Add(p);
            }
            this.ProtocolPoints.ReloadPoints(pc);
        }

        /// <summary>
        /// First and Last throw on an empty point list.
        /// </summary>
        public int GetFirst()
        {
            return this.ProtocolPoints.First().Value;
        }

        public int GetLast()
        {
            return this.ProtocolPoints.Last().Value;
        }
        #endregion
    }

    public class ProtocolPoint
    {
        public TimeSpan Time { get; set; }
        
        public int Value { get; set; }

        public ProtocolPoint() { }
    }

    public class ProtocolPointCollection : List<ProtocolPoint>
    {
        public TimeSpan GetDuration()
        {
            double min = this.Sum(item => item.Time.TotalMinutes);
            return TimeSpan.FromMinutes(min);
        }

        public void ReloadPoints(ProtocolPointCollection points)
        {
            this.Clear();
            this.AddRange(points);
        }
    }
}
