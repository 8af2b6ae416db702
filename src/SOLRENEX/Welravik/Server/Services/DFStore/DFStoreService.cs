/*
 * Writes the current values of configured pool properties once a minute into tab-separated daily
 * files under a "data" folder, and returns a given day's file as bytes on request. Construction
 * resolves each configured variable to a pool property with a column caption. Start publishes the
 * date of the oldest file as MinDate and starts the timer. Each tick creates the day's file with a
 * header row if it is new, then appends one row. Writing, lookup and listing all share the
 * d.MM.yyyy file name format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using SOLRENEX.Welravik.Server.Services.Fyto;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Welravik.Common;
using System.Globalization;

namespace SOLRENEX.Welravik.Server.Services.DFStore
{
    /// <summary>
    /// Pairs a pool property with the caption written for it in the file header row.
    /// </summary>
    public class TrackVar
    {
        public Property Var;
        public string Caption;
    }

    [XConfig(typeof (DFStoreConfig))]
    public class DFStoreService : Service
    {
        public const string TypeID = "df-store";

        private static readonly ILogger logger = Logger.GetLogger(typeof(DFStoreService));

        Timer DataTimer;

        /// <summary>
        /// Published so clients can see how far back data reaches; its value is set in Start.
        /// </summary>
        private TextProp MinDate = new TextProp("MinDate", "");

        private FytoService fyto;

        public string DataPath;

        public DFStoreService(PoolService pool, DFStoreConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            DataPath = System.IO.Path.Combine(path, "data");
            if (!Directory.Exists(DataPath))
            {
                Directory.CreateDirectory(DataPath);
            }

            fyto = pool.TryGetService<FytoService>(FytoService.TypeID);
            
            Insert(MinDate, "MinDate", true);
            
            GenerateVariables(pool, cfg);
        }

        List<TrackVar> dvars = new List<TrackVar>();
        public override void Execute(Message pck)
        {
            if (pck.Command == DFStoreCommand.GetFile)
            {
                GetFile(pck);
                return;
            }
            base.Execute(pck);
        }

        public TrackVar[] GetDataList()
        {
            return dvars.ToArray();
        }

        /// <summary>
        /// Columns follow the order of the configured variables, and each caption falls back to the
        /// property's own name when the "column" attribute is empty.
        /// </summary>
        private void GenerateVariables(PoolService pool, DFStoreConfig cfg)
        {
            foreach (var var in cfg.Variables)
            {
                string name = var.Name;

                var prop = pool.GetProperty(name);
                string caption = string.IsNullOrEmpty(var.Caption) ? prop.Name : var.Caption;

                dvars.Add(new TrackVar { Var = prop, Caption = caption  });                                
            }
        }

        public override void Start()
        {
            // SelectFile sorts oldest first, so files[0] holds the earliest day. With no matching
            // files, MinDate becomes the current time.
            var files = SelectFile(new DateTime(2012, 1, 1), DateTime.Now);
            DateTime min = DateTime.Now;
            if (files.Length > 0)
            {
                min = FileNameToDate(files[0]);
            }
            MinDate.SetModel(min.ToString(CultureInfo.InvariantCulture));
         
            // A 60000 ms period gives one row per minute; System.Timers.Timer raises Elapsed on
            // thread-pool threads.
            DataTimer = new Timer(60000);
            DataTimer.Elapsed += DataTimer_Elapsed;
            DataTimer.Start();
            base.Start();
        }
        public override void Stop()
        {
            DataTimer.Stop();
            base.Stop();
        }

        void DataTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime time = DateTime.Now;
            string path = DataPath;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            // The name formats the tick's local date as day without a leading zero, two-digit
            // month and four-digit year, so rows move to a new file at local midnight.
            string name = System.IO.Path.Combine(path, time.ToString(DateFormat, CultureInfo.InvariantCulture) + FileExt);
            // The header is written only when the file does not exist yet, so every later row in
            // the same file is appended beneath it.
            if (!System.IO.File.Exists(name))
            {
                using (StreamWriter writer = System.IO.File.CreateText(name))
                {
                    writer.Write("Date");
                    foreach (var var in dvars)
                    {
                       writer.Write("\t" + var.Caption);
                    }
                    writer.WriteLine();
                }
            }
            using (StreamWriter writer = System.IO.File.AppendText(name))
            {
                // Each row starts with the invariant-culture timestamp, followed by each property
                // formatted through "{0}", separated by tabs.
                writer.Write(string.Format("{0}", time.ToString(CultureInfo.InvariantCulture)));

                foreach (var var in dvars)
                {
                    writer.Write(string.Format("\t{0}", var.Var));
                }
                writer.WriteLine();
            }
        }

        /// <summary>
        /// ParseExact throws on any name that does not match the format, which SelectFile relies on
        /// to skip such files.
        /// </summary>
        private DateTime FileNameToDate(string txt)
        {
            txt = Path.GetFileNameWithoutExtension(txt);
            return DateTime.ParseExact(txt, DateFormat, CultureInfo.InvariantCulture);
        }
        private string DateToFileName(DateTime time)
        {
            return Path.Combine(DataPath, time.ToString(DateFormat, CultureInfo.InvariantCulture) + FileExt);
        }

        private const string DateFormat = "d.MM.yyyy";
        private const string FileExt = ".csv";

        #region Message Processing

        // GetFile
        // date <- msg[0]
        // byte[] - resp
        protected void GetFile(Message msg)
        {
            // Any text that cannot be parsed with the invariant culture is reported as
            // INVALID_PARAM_TYPE. Only the day matters, because DateToFileName keeps only the date
            // part.
            DateTime time = default(DateTime);
            var txt = msg.GetArgument<string>(0);
            try
            {
                time = DateTime.Parse(txt, CultureInfo.InvariantCulture);
            }
            catch
            {
                throw new ErrorException(ErrorCode.INVALID_PARAM_TYPE, "DFStoreService.GetFile -> Invalid param type");
            }

            // A day with no file still answers OK, with an empty byte array.
            byte[] buff = new byte[0];
            string file = DateToFileName(time);
            if (File.Exists(file))
            {
                buff = File.ReadAllBytes(file);
            }

            Message resp = MessageBuilder.Create(msg, ErrorCode.OK, buff);
            Send(resp);
        }

        #endregion

        /// <summary>
        /// Returns the paths whose file-name date lies within start and end, both inclusive,
        /// ordered oldest first. Names that fail to parse are silently ignored.
        /// </summary>
        private string[] SelectFile(DateTime start, DateTime end)
        {   
            var files = Directory.GetFiles(DataPath);
            List<string> list = new List<string>();
            foreach (var item in files)
            {
                try
                {
                    var time = FileNameToDate(item);
                    if (time >= start && time <= end)
                    {
                        list.Add(item);
                    }
                }
                catch
                {
                }
            }
            // Parsed dates are compared rather than strings, because d.MM.yyyy text would sort by
            // day of month first.
            list.Sort((a, b) =>
            {
                var ta = FileNameToDate(a);
                var tb = FileNameToDate(b);
                if (ta > tb) return 1;
                if (ta < tb) return -1;
                return 0;
            });

            return list.ToArray();
        }
    }    
}
