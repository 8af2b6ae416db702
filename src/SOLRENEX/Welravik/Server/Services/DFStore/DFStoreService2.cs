/*
 * DFStoreService2 extends DFStoreService with an optional service log that copies a block of PLC
 * memory into a daily tab-separated file under the "servicedata" folder every 30 seconds. The log
 * is built only when the configured length is non-zero, and it is started and stopped ahead of the
 * base store. Each tick reads the words through the PLC service found in the pool under "plc" and
 * appends one timestamped row. Failures are logged and raise that service's Fail flag.
 */
using System;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Welravik.Protocol;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.ServiceModel.IO.Serial;
using SOLRENEX.Hardware.PLC;
using SOLRENEX.Welravik.Common;
using System.Timers;
using SOLRENEX.ServiceModel.MsgBus;
using System.IO;
using SOLRENEX.Welravik.ClientServices;
using System.Globalization;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Welravik.Server.Services.DFStore
{
    class DFServiceLog
    {
        static readonly ILogger logger = Logger.GetLogger(typeof(DFServiceLog));

        Timer ServisTimer;
        int ServisAddr;
        int ServisLength;
        string ServisPath;
        PLC.PlcService plc;

        public DFServiceLog(PoolService pool, DFStoreConfig cfg, string path)
        {
            this.ServisAddr = cfg.Address;
            this.ServisLength = cfg.Length;
            this.ServisPath = Path.Combine(path, "servicedata");
            if (!Directory.Exists(this.ServisPath)) Directory.CreateDirectory(this.ServisPath);
            this.plc = pool.TryGetService<PLC.PlcService>("plc");
        }

        public void Start()
        {
            // The timer exists only after Start, so Stop must not be called first.
            this.ServisTimer = new Timer(30 * 1000);
            this.ServisTimer.Elapsed += this.ServisTimer_Elapsed;
            this.ServisTimer.Start();
        }
        public void Stop()
        {
            this.ServisTimer.Stop();
        }

        void ServisTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int addr = this.ServisAddr;
            int len = this.ServisLength;
            try
            {
                DateTime dt = DateTime.Now;
                string path = this.ServisPath;
                if(!Directory.Exists(path)) Directory.CreateDirectory(path);
                // Writes one file per day, named from the local date. The header is written only
                // when that day's file does not exist yet.
                string file = Path.Combine(path, dt.ToString("d.MM.yyyy") + ".csv");
                if (!File.Exists(file))
                {
                    using (StreamWriter wr = File.CreateText(file))
                    {
                        wr.Write("Date");
                        for (int i = 0; i < len ; i++)
                        {
                            // Header columns are decimal addresses; for example, address 100 and
                            // length 3 give Date, 100, 101, 102.
                            wr.Write("\t{0}",addr+i);
                        }
                        wr.WriteLine();
                    }
                }

                // The PlcMem indexer is used with absolute addresses, so the row loop runs from
                // addr to addr+len-1 to line up with the header columns.
                PlcMem mem = new PlcMem(addr, len, this.plc.plc);

                using (StreamWriter wr = File.AppendText(file))
                {
                    // The timestamp uses the invariant culture, so rows read the same whatever the
                    // machine's locale. Each word follows as four hex digits, for example 0x00FF.
                    wr.Write(dt.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    for (int i = addr; i < addr+len ; i++)
                    {
                        wr.Write("\t0x{0:X4}",mem[i]);
                    }
                    wr.WriteLine();
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                this.plc.Fail.SetModel(true);
            }
        }
    }
    /// <summary>
    /// Jednoduchy PLCStore 
    /// </summary>
    class DFStoreService2 : DFStoreService
    {
        static readonly ILogger logger = Logger.GetLogger(typeof(DFStoreService2));

        DFServiceLog serviceLog;

        public DFStoreService2(PoolService pool, DFStoreConfig cfg, string path)
            : base(pool, cfg, path)
        {
            // A length of zero leaves serviceLog null, which Start and Stop check before use.
            bool onlyFlags = (cfg.Length == 0);
            if (!onlyFlags)
            {
                this.serviceLog = new DFServiceLog(pool, cfg, path); 
            }
        }

        public override void Start()
        {
            if (this.serviceLog != null) this.serviceLog.Start();
            
            base.Start();
        }
        public override void Stop()
        {
            if (this.serviceLog != null) this.serviceLog.Stop();

            base.Stop();
        }

    }
}
