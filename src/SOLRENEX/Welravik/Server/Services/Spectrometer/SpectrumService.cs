/*
 * Runs a spectrometer as a bus service. A channel is opened over either a serial detector or a
 * fake one, and the latest spectrum is published as JSON through the data property. When the
 * channel reports Running, calibration constants are read on a background task and hwpresent is
 * set; when it reports Failed, hwpresent is cleared. Start copies the command strings from config,
 * starts the channel and then launches a loop that takes a spectrum every period. Stop signals
 * that loop, stops the channel and waits for both. A GET_VALUE request for "data" takes a fresh
 * spectrum on demand.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Hardware;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Hardware.Pen.SpectraPen;
using SOLRENEX.Hardware.Pen.SpectraPen.Fake;
using SOLRENEX.Hardware.Pen;
using SOLRENEX.Welravik.Common;
using Newtonsoft.Json;

namespace SOLRENEX.Welravik.Server.Services.Spectrometer
{
    class SpectrumService : Service
    {
        public static readonly ILogger logger = Logger.GetLogger(typeof(SpectrumService));

        private string CMD_Take_Spectrum;
        private string CMD_Set_ITime;
        private string CMD_Get_ITime;
        private string CMD_GET_Const;

        /// <summary>
        /// Filled asynchronously after the channel reaches Running, so spectra taken before that
        /// read finishes carry null constants.
        /// </summary>
        private double[] SConst;

        readonly TextProp data = new TextProp("data", String.Empty);

        readonly IntProp itime = new IntProp("itime", 0);

        readonly BoolProp hwpresent = new BoolProp("hwpresent", false);

        readonly TextProp errortext = new TextProp("errortext", String.Empty);

        private SOLRENEX.Hardware.Pen.SpectraPen.SpectraPenChannel channel;

        private SpectrumConfig config;

        /// <summary>
        /// Starts unsignaled; Stop sets it to end the measuring loop, and the loop's WaitOne
        /// doubles as the period delay.
        /// </summary>
        private readonly ManualResetEvent terminated;

        private Task measureTask;

        private Object locker = new object();

        public SpectrumService(PoolService pool, SpectrumConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            config = cfg;

            Insert(data);
            Insert(itime);
            Insert(hwpresent);
            Insert(errortext);

            terminated = new ManualResetEvent(false);

            if (string.IsNullOrEmpty(cfg.Fake))
                channel = new SOLRENEX.Hardware.Pen.SpectraPen.SpectraPenChannel(new SOLRENEX.Hardware.Pen.SpectraPen.SpectraPenSerialDetector(PenDetector.ANY));
            else
                channel = new SpectraPenChannel(new SpectraPenFakeDetector(path));

            channel.OnState += new ModuleStatehandler(Channel_OnState);
        }

        /// <summary>
        /// Called by the channel on state changes. Only Running and Failed are acted on; other
        /// states leave the properties unchanged.
        /// </summary>
        private void Channel_OnState(IModule module, ModuleState state)
        {
            switch (state)
            {
                case ModuleState.Running:
                    lock (locker)
                    {
                        try
                        {
                            // The read runs asynchronously, so errortext and hwpresent are updated
                            // before the constants arrive, and the catch below only sees failures
                            // in starting the task itself.
                            Task.Factory.StartNew(() =>
                            {
                                SConst = ReadSConst();
                            });

                            errortext.SetModel(string.Empty);
                            hwpresent.SetModel(true);
                        }
                        catch (Exception ex)
                        {
                            SpectrumService.logger.Debug(string.Format("Problem with reading const: {0}", ex.Message));
                        }
                    }
                    break;
                case ModuleState.Failed:
                    hwpresent.SetModel(false);
                    break;
            }
        }

        /// <summary>
        /// Measuring loop: WaitOne returns false on each timeout, so one spectrum is taken per
        /// period until terminated is set. Iterations while the channel is not Running are skipped,
        /// and per-iteration exceptions are logged so the loop keeps running.
        /// </summary>
        private void StartMeasure()
        {
            try
            {
                measureTask = Task.Factory.StartNew(() =>
                    {
                        TimeSpan period = config.Period;
                        while (!terminated.WaitOne(period))
                        {
                            try
                            {
                                if (channel.State != ModuleState.Running)
                                    continue;

                                Spectrum data=null;

                                data = TakeSpectrum();

                                var date = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                var val = JsonConvert.SerializeObject(data);

                                this.data.Set(val);
                            }
                            catch (Exception ex)
                            {
                                SpectrumService.logger.Warn(ex.Message);
                            }
                        }
                    }, TaskCreationOptions.LongRunning);
            }
            catch (Exception e)
            {
                SpectrumService.logger.Error(e);
            }
        }

        /// <summary>
        /// The commands must be copied before the channel starts, because the state handler and
        /// measuring loop use them as soon as it runs.
        /// </summary>
        public override void Start()
        {
            CMD_Take_Spectrum = config.CmdTake;
            CMD_Get_ITime = config.CmdGetITime;
            CMD_Set_ITime = config.CmdSetITime;
            CMD_GET_Const = config.CmdGetConst;
            
            channel.Start();
            base.Start();

            StartMeasure();
        }

        /// <summary>
        /// Signals the loop first so it stops issuing commands, then waits for the channel to reach
        /// Stopped and for the loop task to finish before stopping the base service.
        /// </summary>
        public override void Stop()
        {
            terminated.Set();

            channel.Stop();
            channel.WaitForState(ModuleState.Stopped);
            if (measureTask != null)
                Task.WaitAll(measureTask);

            base.Stop();
        }

        public override void Execute(SOLRENEX.ServiceModel.MsgBus.Message msg)
        {
            switch (msg.Command)
            {
                // Only the name "data" gets a reply; any other name is consumed without a
                // response.
                case SpectrumCommands.GET_VALUE:

                    string name = msg.GetArgument<string>(0);

                    if (name == "data")
                    {
                        Spectrum data=null;

                        data = TakeSpectrum();

                        var val = JsonConvert.SerializeObject(data);

                        var answ = MessageBuilder.Create(msg, SOLRENEX.ServiceModel.MsgBus.Messages.Response, name, val);

                        Send(answ);
                    }
                    break;
                default:
                    base.Execute(msg);
                    break;
            }
        }

        /// <summary>
        /// answ[1] is taken as the float samples. When SPC returns null, an empty Spectrum with
        /// default fields is returned instead of throwing.
        /// </summary>
        public Spectrum TakeSpectrum()
        {
            var answ = channel.SPC(CMD_Take_Spectrum, null);
            Spectrum spectr = new Spectrum();
            if (answ != null)
            {
                spectr.SConst = SConst;
                spectr.Data= (float[])answ[1];
                spectr.Date = DateTime.Now;
            }

            return spectr;
        }

        /// <summary>
        /// answ[0] is taken as the constants array. Failures are logged at debug level and rethrown
        /// to the caller.
        /// </summary>
        public double[] ReadSConst()
        {
            double[] consts = null;
            try
            {
                var answ = channel.SPC(CMD_GET_Const, null);
                consts = (double[])answ[0];
            }
            catch (Exception ex)
            {
                SpectrumService.logger.Debug(string.Format("ReadSConst error: {0}", ex.Message));
                throw;
            }
            return consts;
        }
    }
}
