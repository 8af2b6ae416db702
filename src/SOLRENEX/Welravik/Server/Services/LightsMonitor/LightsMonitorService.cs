/*
 * Adds up the hours each configured light spends switched on and keeps the totals in lights.json
 * under the given path. At start, each light gets its saved hours, matched by type and index, and
 * a start time if it is on. Each State change closes or opens a run and saves the file. A read
 * adds the open run to the stored hours without changing them, and a set replaces a light's hours
 * and restarts its open run. Switch, the read and the set lock the list around their work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Welravik.Common;

namespace SOLRENEX.Welravik.Server.Services.LightsMonitor
{
    /// <summary>
    /// &lt;light type="LAMP|LED|UV" index="1" source="plc.White1"/&gt; for each light counted
    /// </summary>
    public class LightsMonitorConfig : ServiceConfig
    {
        /// <summary>
        /// Each &lt;light&gt; child of the service's config element, in document order.
        /// </summary>
        public IEnumerable<XElement> Lights { get { return Root.Elements("light"); } }

        public LightsMonitorConfig(XElement root) : base(root)
        {
        }
    }

    /// <summary>
    /// Counts the hours each light's State is on, kept in lights.json; 600 reads them all (JSON), 601 sets one
    /// </summary>
    public class LightsMonitorService : Service
    {
        public const string TypeID = "lights-monitor";

        /// <summary>
        /// One light's record: the stored hours up to the last switch or set, and On, the start of
        /// the current on-run, or null while the light is off.
        /// </summary>
        public class Uptime
        {
            public string Type;
            public int Index;
            public double Hours;
            /// <summary>
            /// On is left out of lights.json, so after a restart a lit light counts from the new
            /// start time, and downtime is never added.
            /// </summary>
            [JsonIgnore]
            public DateTime? On;
        }

        private readonly string file;
        private readonly List<Uptime> uptimes = new List<Uptime>();

        public LightsMonitorService(PoolService pool, LightsMonitorConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            file = Path.Combine(path, "lights.json");
            // A missing file means every light starts at zero hours.
            var saved = File.Exists(file) ? JsonConvert.DeserializeObject<List<Uptime>>(File.ReadAllText(file)) : new List<Uptime>();
            foreach (var e in cfg.Lights)
            {
                // A source property that is not an ILight throws InvalidCastException here.
                var light = (ILight)pool.GetProperty((string)e.Attribute("source"));
                // Both attributes are required: a missing index makes the explicit int conversion
                // throw ArgumentNullException.
                var uptime = new Uptime { Type = (string)e.Attribute("type"), Index = (int)e.Attribute("index") };
                // A light with no saved entry gets 0 from FirstOrDefault; if there are duplicate
                // entries, the first one wins.
                uptime.Hours = saved.Where(u => u.Type == uptime.Type && u.Index == uptime.Index).Select(u => u.Hours).FirstOrDefault();
                uptime.On = light.State.Value ? DateTime.Now : (DateTime?)null;
                // The handler reads the light's current State value, not the changed property, and
                // works on this light's own uptime record.
                light.State.OnChange += p => Switch(uptime, light.State.Value);
                uptimes.Add(uptime);
            }
        }

        public override void Execute(Message message)
        {
            switch (message.Command)
            {
                case LightsMonitorCommand.ReadMotoHours:
                    lock (uptimes)
                    {
                        // Example: 10 stored hours plus a light on for 30 minutes reads as 10.5.
                        // Only copies are made, so stored records are untouched.
                        var now = uptimes.Select(u => new Uptime { Type = u.Type, Index = u.Index, Hours = Hours(u) });
                        // The Select is lazy, so serialising it inside the lock is what makes the
                        // records get read under the lock.
                        Send(MessageBuilder.Create(message, ErrorCode.OK, JsonConvert.SerializeObject(now)));
                    }
                    break;
                case LightsMonitorCommand.SetMotoHour:
                    // The arguments are the type id, the index and the new whole hours; each
                    // record's type text is mapped through LightType.GetId for the comparison.
                    var type = message.GetArgument<int>(0);
                    var index = message.GetArgument<int>(1);
                    var uptime = uptimes.FirstOrDefault(u => LightType.GetId(u.Type) == type && u.Index == index);
                    // An unknown type and index pair fails with INVALID_PARAM_RANGE before
                    // anything changes.
                    if (uptime == null) throw new ErrorException(ErrorCode.INVALID_PARAM_RANGE, "Unknown light {0} {1}", type, index);
                    lock (uptimes)
                    {
                        uptime.Hours = message.GetArgument<int>(2);
                        // A light that is on restarts its run now, so time before the set is not
                        // added on top of the new hours.
                        if (uptime.On != null) uptime.On = DateTime.Now;
                        Save();
                    }
                    Send(MessageBuilder.Create(message, ErrorCode.OK));
                    break;
                default:
                    base.Execute(message);
                    break;
            }
        }

        private static double Hours(Uptime u)
        {
            // The stored hours plus the open run so far; for example, 2.0 stored hours and a light
            // on for 90 minutes give 3.5.
            return u.Hours + (u.On == null ? 0 : (DateTime.Now - u.On.Value).TotalHours);
        }

        private void Switch(Uptime uptime, bool on)
        {
            lock (uptimes)
            {
                // A repeated on or off leaves the record unchanged, so duplicate State events do
                // not reset the start of the run.
                if (on == (uptime.On != null)) return;
                // The run so far is folded into Hours before the start time changes, so no time is
                // lost or counted twice.
                uptime.Hours = Hours(uptime);
                uptime.On = on ? DateTime.Now : (DateTime?)null;
                Save();
            }
        }

        private void Save()
        {
            // The whole file is rewritten with every record in config order. Callers hold the
            // lock, so writes do not interleave.
            File.WriteAllText(file, JsonConvert.SerializeObject(uptimes));
        }
    }
}
