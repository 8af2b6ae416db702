/*
 * Drives a FluorPen directly through a FluorPenChannel, using a serial detector or, when the
 * config's Fake attribute is set, a fake detector built from the service path. Channel state
 * events set hwstate, ready, busy and fail. Ft and Qy measurements run from two timers when
 * auto-run is on, or on demand when a client writes the matching code to command. Each measurement
 * queries the pen, derives its value from the answer fields and stamps it into ft or qy. Intensity
 * changes go to the pen as DS commands; period and auto-run changes are stored in the PenConfig.
 */
using SOLRENEX.Hardware.Pen.FluorPen;
using SOLRENEX.Hardware.Pen.FluorPen.Fake;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace SOLRENEX.Welravik.Server.Services.Pen
{
    class PenService2 : SOLRENEX.ServiceModel.MsgBus.Server.Service
    {
        private static readonly SOLRENEX.Utils.Loggers.ILogger logger = SOLRENEX.Utils.Loggers.Logger.GetLogger(typeof(PenService2));

        public static readonly string TypeID = "fluorpen2";
        private SOLRENEX.Hardware.Pen.FluorPen.FluorPenChannel channel;
        private BoolProp hwpresent = new BoolProp("hwpresent", false);

        /// <summary>
        /// Starts as Fail until the channel reports Running or Failed.
        /// </summary>
        private IntProp hwState = new IntProp("hwstate", STATE.Fail);
        private BoolProp busy = new BoolProp("busy", false);

        private BoolProp fail = new BoolProp("fail", false);

        private DateProp<int> ft = new DateProp<int>("Ft", 0);

        private DateProp<double> qy = new DateProp<double>("Qy", 0.0);

        private Timer ft_timer;

        private IntProp ft_period = new IntProp("ft_period", 30, 1, int.MaxValue);
        private Timer qy_timer;

        private IntProp qy_period = new IntProp("qy_period", 600, 1, int.MaxValue);
        private PenConfig cfg;

        private BoolProp autoRun = new BoolProp("auto-run", false);

        /// <summary>
        /// Intensities range 10..100 and start at 90; they are sent to the pen only while it is
        /// present.
        /// </summary>
        private IntProp m_Intesity = new IntProp("m_intensity", 90, 10, 100);

        private IntProp s_Intesity = new IntProp("s_intensity", 90, 10, 100);
        private IntProp command = new IntProp("command", 0);

        public PenService2(IPoolService pool, PenConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            this.cfg = cfg;

            Insert(hwpresent, "ready", true);
            Insert(fail);
            Insert(ft);
            Insert(qy);
            Insert(ft_period);
            Insert(qy_period);
            Insert(autoRun);
            Insert(m_Intesity);
            Insert(s_Intesity);
            Insert(hwState, "state", true);
            Insert(command);
            Insert(busy);

            var ftSec = cfg.FtPeriod;
            var qySec = cfg.QyPeriod;

            // Any non-empty Fake value selects the fake detector, which receives the service path.
            if (string.IsNullOrEmpty(cfg.Fake))
                channel = new SOLRENEX.Hardware.Pen.FluorPen.FluorPenChannel(new FluorPenSerialDetector());
            else
                channel = new SOLRENEX.Hardware.Pen.FluorPen.FluorPenChannel(new FluorPenFakeDetector(path));

            ft_timer = new System.Timers.Timer();
            qy_timer = new System.Timers.Timer();
            ft_timer.Interval = ftSec * 1000;
            qy_timer.Interval = qySec * 1000;

            // Period handlers are attached after the initial values are set, so loading them does
            // not write back into the config.
            ft_period.SetModel(ftSec);
            qy_period.SetModel(qySec);
            ft_period.OnChange += ft_period_OnChange;
            qy_period.OnChange += qy_period_OnChange;

            channel.OnState += Channel_OnState;
            autoRun.OnChange += AutoRun_OnChange;

            ft_timer.Elapsed += Ft_timer_Elapsed;
            qy_timer.Elapsed += Qy_timer_Elapsed;

            m_Intesity.OnChange += M_Intesity_OnChange;
            s_Intesity.OnChange += S_Intesity_OnChange;
            command.OnChange += Command_OnChange;

            var isAutoRun = cfg.AutoRun;
            // Set last, after all handlers are attached, so a saved true value can enable the
            // timers here. Ticks before the channel is running return early because hwpresent is
            // false.
            autoRun.SetModel(isAutoRun);
        }

        /// <summary>
        /// Writing 3 (Ft) or 4 (Qy) runs that measurement synchronously on the writer's thread
        /// through the timer handler with null arguments; any other value does nothing.
        /// </summary>
        private void Command_OnChange(Property prop)
        {
            switch (command.Value)
            {
                case STATE.Ft:
                    Ft_timer_Elapsed(null, null);
                    break;

                case STATE.Qy:
                    Qy_timer_Elapsed(null, null);
                    break;
            }
        }

        private void Qy_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Nothing is attempted until the channel has reported Running.
            if (!hwpresent.Value) return;
            hwState.SetModel(STATE.Qy);
            busy.SetModel(true);
            try
            {
                // Answer fields 1 and 2 give numer and fields 3 and 4 give denom, and Fv/Fm =
                // (denom - numer) / denom. For example, 900, 100, 1100, 100 give numer 800, denom
                // 1000 and 0.2.
                CommandQy cmd = new CommandQy();
                var ret = this.channel.Query(cmd);
                var fmNumer = (int)ret.Answer[1];
                var fmDenom = (int)ret.Answer[2];
                var fmQ = (int)ret.Answer[3];
                var fmQDenom = (int)ret.Answer[4];
                var numer = fmNumer - fmDenom;
                var denom = fmQ - fmQDenom;
                var fvFm = 0.0000;
                // A non-positive denom or a negative numer leaves 0, avoiding division by zero and
                // ratios above 1.
                if (denom > 0)
                    if (numer >= 0)
                        fvFm = ((double)denom - (double)numer) / (double)denom;
                qy.SetModel(fvFm);
                // 清除存储器数据，以保证有足够空间存储下一次操作
                var count = this.channel.MC();  // 获取存储器内数据数量
                if (count < 1024)
                    this.channel.ME();
                busy.SetModel(false);
                hwState.SetModel(STATE.Ready);
            }
            catch (System.Exception ex)
            {
                // Any failure, including a missing answer field, logs only the message and sets
                // Fail; hwpresent stays true, so later ticks try again.
                logger.Error(ex.Message);
                busy.SetModel(false);
                hwState.SetModel(STATE.Fail);
            }
        }

        private void Ft_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!hwpresent.Value) return;
            try
            {
                hwState.SetModel(STATE.Ft);
                busy.SetModel(true);
                CommandFt cmd = new CommandFt();
                var ret = this.channel.Query(cmd);
                var fm = (int)ret.Answer[1];
                var ft = (int)ret.Answer[2];
                var math_ft = fm - ft;
                // A negative difference is clamped to 0; fields 1500 and 400 give 1100, while 400
                // and 1500 give 0.
                if (math_ft < 0) math_ft = 0;
                this.ft.SetModel(math_ft);
                busy.SetModel(false);
                hwState.SetModel(STATE.Ready);
            }
            catch (System.Exception ex)
            {
                logger.Error(ex.Message);
                busy.SetModel(false);
                hwState.SetModel(STATE.Fail);
            }
        }

        // 自动测量
        private void AutoRun_OnChange(Property prop)
        {
            cfg.AutoRun = autoRun.Value;
            // The first timed measurement runs one interval after enabling, not at once.
            ft_timer.Enabled = autoRun.Value;
            qy_timer.Enabled = autoRun.Value;
        }

        public override void Start()
        {
            channel.Start();
            base.Start();
        }

        public override void Stop()
        {
            channel.Stop();
            channel.WaitForState(ModuleState.Stopped);
            base.Stop();
        }

        #region 测量模块响应处理

        private void Channel_OnState(IModule module, ModuleState state)
        {
            switch (state)
            {
                case ModuleState.Running:
                    hwState.SetModel(STATE.Ready);
                    hwpresent.SetModel(true);
                    fail.SetModel(false);
                    busy.SetModel(false);
                    // Intensities are refreshed on a separate task once the pen is present,
                    // because their change handlers ignore values while hwpresent is false.
                    Task.Factory.StartNew(() =>
                    {
                        m_Intesity.Refresh();
                        s_Intesity.Refresh();
                    });

                    break;

                case ModuleState.Failed:
                    // A failed channel shows as Disconnected with fail set; other channel states
                    // leave the properties unchanged.
                    hwState.SetModel(STATE.Disconnected);
                    hwpresent.SetModel(false);
                    fail.SetModel(true);
                    busy.SetModel(false);
                    break;
            }
        }
        #endregion 测量模块响应处理

        #region 测量参数更改

        private void qy_period_OnChange(Property prop)
        {
            var secs = qy_period.Value;
            cfg.QyPeriod = secs;
            // Applies to the running timer at once; 600 s becomes 600000 ms.
            qy_timer.Interval = secs * 1000;
        }

        private void ft_period_OnChange(Property prop)
        {
            var secs = ft_period.Value;
            cfg.FtPeriod = secs;
            ft_timer.Interval = secs * 1000;
        }

        private void S_Intesity_OnChange(Property prop)
        {
            if (!hwpresent.Value) return;
            var saturationIntensity = s_Intesity.Value;
            // "AI" carries the saturation intensity and "FS" the measuring intensity. A change
            // made while the pen is absent is skipped here and only reaches the pen through the
            // refresh when the channel reports Running.
            CommandDS cmd = new CommandDS("AI", saturationIntensity);
            this.channel.Send(cmd);
        }

        private void M_Intesity_OnChange(Property prop)
        {
            if (!hwpresent.Value) return;
            var measuringIntensity = m_Intesity.Value;
            CommandDS cmd = new CommandDS("FS", measuringIntensity);
            this.channel.Send(cmd);
        }
        #endregion 测量参数更改
    }

    /// <summary>
    /// 设备状态
    /// </summary>
    static class STATE
    {
        /// <summary>
        /// These codes are shared by hwstate here, by the PLC Pen_State that PenService switches
        /// on, and by the command values both services use.
        /// </summary>
        public const int Ready = 0;
        public const int Fail = 1;
        public const int Disconnected = 2;
        public const int Ft = 3;
        public const int Qy = 4;
    }
}
