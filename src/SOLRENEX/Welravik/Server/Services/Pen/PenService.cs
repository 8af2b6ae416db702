/*
 * Exposes a fluorescence pen that is driven through PLC properties in the pool. It republishes the
 * PLC's state, intensity and command properties under its own names and derives ready, busy and
 * fail flags from the PLC state. It also turns the PLC's new-result flags into timestamped Ft and
 * Qy values. Start loads the PenConfig settings into the properties and timers; later changes are
 * written back to the config, which Stop saves. With auto-run on, two timers write FT or QY
 * commands and wait for the matching new-result flag.
 */
using SOLRENEX.Welravik.Server.Services.Fyto;
using SOLRENEX.Hardware.Pen.FluorPen;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using System.Timers;

namespace SOLRENEX.Welravik.Server.Services.Pen
{
    [XConfig(typeof(PenConfig))]
    public class PenService : Service
    {
        private BoolProp Ready = new BoolProp("ready", false);
        private BoolProp Busy = new BoolProp("busy", false);

        private BoolProp Fail = new BoolProp("fail", false);

        private IntProp HwState;

        private IntProp M_Intesity;
        private IntProp S_Intesity;

        /// <summary>
        /// Periods are in seconds, limited to at least 1; the timers get them times 1000, so 30
        /// becomes 30000 ms.
        /// </summary>
        private IntProp Ft_Period = new IntProp("ft_period", 30, 1, int.MaxValue);
        private IntProp Qy_Period = new IntProp("qy_period", 600, 1, int.MaxValue);

        /// <summary>
        /// 自动测量
        /// </summary>
        private BoolProp AutoRun = new BoolProp("auto-run", false);
        public BoolProp Ft_new { get; private set; }
        public BoolProp Qy_new { get; private set; }
        private DateProp<int> Ft = new DateProp<int>("Ft", 0);

        private DateProp<double> Qy = new DateProp<double>("Qy", 0);

        private Timer Ft_Timer;
        private Timer Qy_timer;

        private IntProp plcFt;
        private IntProp plcQy;
        public IntProp Cmd { get; private set; }

        private PenConfig cfg;

        public PenService(SOLRENEX.ServiceModel.MsgBus.Server.IPoolService pool, ServiceConfig scfg, string path)
            : base(pool, scfg.Name)
        {
            cfg = (PenConfig)scfg;

            Insert(Ready, true);
            Insert(Busy, true);
            Insert(Fail, true);
            // The direct cast throws if plc.Pen_State is another property type; the properties
            // fetched with as below become null in that case instead.
            HwState = (IntProp)pool.GetProperty("plc.Pen_State");
            Insert(HwState, "state", true);
            HwState.OnChange += State_OnChange;

            M_Intesity = (IntProp)pool.GetProperty("plc.Set_Measuring_Intensity");
            Insert(M_Intesity, "m_intensity", true);
            S_Intesity = (IntProp)pool.GetProperty("plc.Set_Saturation_Intensity");
            Insert(S_Intesity, "s_intensity", true);
            Cmd = (IntProp)pool.GetProperty("plc.Pen_Cmd");
            Insert(Cmd, "command", true);
            Insert(Ft_Period);
            Insert(Qy_Period);
            Insert(AutoRun);
            Insert(Ft, true);
            Insert(Qy, true);

            plcFt = pool.GetProperty("plc.Ft_Actual") as IntProp;
            plcQy = pool.GetProperty("plc.Qy_Actual") as IntProp;

            Ft_new = pool.GetProperty("plc.Ft_New") as BoolProp;
            Qy_new = pool.GetProperty("plc.Qy_New") as BoolProp;

            Ft_Timer = new System.Timers.Timer();
            Qy_timer = new System.Timers.Timer();

            Qy_new.OnChange += Qy_new_OnChange;
            Ft_new.OnChange += Ft_new_OnChange;
        }

        /// <summary>
        /// The PLC raises Ft_New when a result is ready. This handler clears the flag so the next
        /// result shows as a new change, then copies plc.Ft_Actual into Ft.
        /// </summary>
        private void Ft_new_OnChange(Property prop)
        {
            bool value = Ft_new.Value;
            // Only a change to true is acted on; a change to false does nothing.
            if (value)
            {
                Ft_new.Set(false);
                Ft.SetModel(plcFt.Value);
            }
        }

        private void Qy_new_OnChange(Property prop)
        {
            bool value = Qy_new.Value;
            if (value)
            {
                Qy_new.Set(false);
                // The PLC value is scaled by 1/1000, so 812 becomes 0.812.
                Qy.SetModel(plcQy.Value / 1000.0);
            }
        }

        /// <summary>
        /// Ready sets only ready, Fail sets only fail, and Disconnected clears all three flags. Ft
        /// or Qy (measuring) sets ready and busy. Any other code leaves the flags unchanged.
        /// </summary>
        private void State_OnChange(Property prop)
        {
            var state = HwState.Value;
            switch (state)
            {
                case STATE.Ready:
                    Ready.SetModel(true);
                    Busy.SetModel(false);
                    Fail.SetModel(false);
                    break;
                case STATE.Fail:
                    Ready.SetModel(false);
                    Busy.SetModel(false);
                    Fail.SetModel(true);
                    break;
                case STATE.Disconnected:
                    Ready.SetModel(false);
                    Busy.SetModel(false);
                    Fail.SetModel(false);
                    break;
                case STATE.Ft:
                case STATE.Qy:
                    Ready.SetModel(true);
                    Busy.SetModel(true);
                    Fail.SetModel(false);
                    break;
            }
        }

        public override void Start()
        {
            var mInt = cfg.MeasuringIntensity;
            var sInt = cfg.SaturationIntensity;
            // Handlers are attached only after the config values are set, so these initial writes
            // do not trigger the write-back handlers.
            M_Intesity.Set(mInt);
            S_Intesity.Set(sInt);
            M_Intesity.OnChange += M_Intesity_OnChange;
            S_Intesity.OnChange += S_Intesity_OnChange;

            var ftSec = cfg.FtPeriod;
            var qySec = cfg.QyPeriod;

            Ft_Period.SetModel(ftSec);
            Qy_Period.SetModel(qySec);
            Ft_Period.OnChange += Ft_Period_OnChange;
            Qy_Period.OnChange += Qy_Period_OnChange;

            var autoRun = cfg.AutoRun;
            AutoRun.SetModel(autoRun);
            AutoRun.OnChange += AutoRun_OnChange;

            // Clears any stale new-result flags in the PLC before measurements begin.
            Qy_new.Set(false);
            Ft_new.Set(false);

            Ft_Timer.Interval = ftSec * 1000;
            Ft_Timer.Elapsed += Ft_Timer_Elapsed;
            // Timers run only if auto-run was saved as on; the first tick comes one interval after
            // enabling.
            Ft_Timer.Enabled = autoRun;
            Qy_timer.Interval = qySec * 1000;
            Qy_timer.Elapsed += Qy_timer_Elapsed;
            Qy_timer.Enabled = autoRun;

            base.Start();
        }

        public override void Stop()
        {
            // Timers are stopped before saving so no measurement starts while the file is written;
            // the save keeps periods, intensities and auto-run changed while running.
            Ft_Timer.Enabled = false;
            Qy_timer.Enabled = false;

            cfg.Save();
            base.Stop();
        }

        // 自动测量
        private void AutoRun_OnChange(Property prop)
        {
            // Stored in the config at once; it reaches disk when Stop calls Save.
            cfg.AutoRun = AutoRun.Value;
            Ft_Timer.Enabled = AutoRun.Value;
            Qy_timer.Enabled = AutoRun.Value;
        }

        #region 设置单位测量数据

        /// <summary>
        /// System.Timers raises Elapsed on pool threads, so this flag makes a tick return at once
        /// while an earlier QY measurement is still waiting.
        /// </summary>
        private bool innerQY = false;
        private void Qy_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (innerQY) return;
            innerQY = true;
            try
            {
                // Locking Cmd means only one command is written and awaited at a time, because
                // both timers share the PLC command property. WaitFor holds the lock for up to one
                // minute until Qy_New turns true.
                lock (Cmd)
                {
                    Cmd.Set(COMMAND.QY);
                    Qy_new.WaitFor(true, System.TimeSpan.FromMinutes(1));
                }
            }
            finally
            {
                innerQY = false;
            }
        }

        private bool innerFt = false;
        private void Ft_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (innerFt) return;
            innerFt = true;
            try
            {
                lock (Cmd)
                {
                    Cmd.Set(COMMAND.FT);
                    Ft_new.WaitFor(true, System.TimeSpan.FromMinutes(1));
                }
            }
            finally
            {
                innerFt = false;
            }
        }
        #endregion 设置单位测量数据

        #region 保存配置
        private void Qy_Period_OnChange(Property prop)
        {
            var secs = Qy_Period.Value;
            cfg.QyPeriod = secs;
            // Retimes the running timer at once; 600 s becomes 600000 ms.
            Qy_timer.Interval = secs * 1000;
        }

        private void Ft_Period_OnChange(Property prop)
        {
            var secs = Ft_Period.Value;
            cfg.FtPeriod = secs;
            Ft_Timer.Interval = secs * 1000;
        }

        private void S_Intesity_OnChange(Property prop)
        {
            // Keeps the config in step with intensity values written by clients or the PLC, so
            // Stop saves them.
            cfg.SaturationIntensity = S_Intesity.Value;
        }

        private void M_Intesity_OnChange(Property prop)
        {
            cfg.MeasuringIntensity = M_Intesity.Value;
        }
        #endregion 保存配置
    }

    /// <summary>
    /// Commands written to plc.Pen_Cmd: the measurement the PLC makes the pen take (the STATE it shows meanwhile)
    /// </summary>
    static class COMMAND
    {
        /// <summary>
        /// FT is 3 and QY is 4, taken from STATE.
        /// </summary>
        public const int FT = STATE.Ft;
        public const int QY = STATE.Qy;
    }
}
