
/*
 * Runs a bus of Byte7 devices as one service: the constructor builds a single device channel
 * (serial or fake), creates one variable per configured entry, and starts a background polling
 * task. Every variable talks through a per-address ProxyChannel that shares the one device channel
 * but keeps its own Fail flag, while the service-level Fail follows the device's state events. The
 * constructor order matters: InitDevice must set channel before GenerateVariables wraps it in
 * proxies and before the OnState subscription at the end, and the polling task idles until the
 * channel reports Ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Hardware.Byte7;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.Server.Services.Byte7
{
    internal class Byte7Service : Service
    {
        public static readonly ILogger logger = Logger.GetLogger(typeof(Byte7Service));

        IChannel<Command> channel;

        Byte7ServiceConfig cfg;

        public static readonly string TypeID = "byte7";

        /// <summary>
        /// Service-wide failure flag, set by the channel's error states and cleared on Ready;
        /// per-address flags live on each ProxyChannel.
        /// </summary>
        public BoolProp Fail = new BoolProp("Fail", false);

        public Byte7Service(PoolService pool, Byte7ServiceConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            this.cfg = cfg;

            Insert(Fail, true);

            InitDevice();

            GenerateVariables(cfg);

            InitLoop();

            channel.OnState += Channel_OnState;
        }

        public override void Start()
        {
            // Only a freshly created or stopped service starts; a second Start while running
            // returns without touching the channel.
            if ( State != ModuleState.Created && State != ModuleState.Stopped )
                return;
            channel.Start();
            base.Start();   
        }

        public override void Stop()
        {
            channel.Stop();
            base.Stop();
        }

        /// <summary>
        /// Variables polled round after round with ReadValue while the channel is Ready; every kind
        /// of probe lands here.
        /// </summary>
        private List<Hardware.Byte7.IReadable> vars = new List<Hardware.Byte7.IReadable>();

        /// <summary>
        /// Variables whose settings are read once each time the channel becomes Ready; only lights
        /// are added, and ReadValue never polls them.
        /// </summary>
        private List<Hardware.Byte7.IReadable> initVars = new List<Hardware.Byte7.IReadable>();

        /// <summary>
        /// One proxy per device address, created on demand by GetChannel and keyed by the address
        /// from the config.
        /// </summary>
        private Dictionary<int, ProxyChannel> proxies = new Dictionary<int, ProxyChannel>();

        private void GenerateVariables(Byte7ServiceConfig cfg)
        {
            // Entries whose Type is not listed below are skipped silently; a listed Type whose
            // entry is not the matching config subclass throws InvalidCastException at the cast,
            // which aborts the constructor.
            foreach (var varcfg in cfg.Variables)
            {
                switch (varcfg.Type)
                {
                    case "light":
                        {
                            var config = (Byte7ServiceConfig.LightConfig)varcfg;
                            CreateLight(config);
                            break;
                        }
                    case "lightprobe":
                        {
                            var config = (Byte7ServiceConfig.Sensor10bConfig)varcfg;
                            CreateLightProbe(config);
                            break;
                        }
                    case "probe":
                        {
                            var config = (Byte7ServiceConfig.Sensor10bConfig)varcfg;
                            CreateProbe(config);
                            break;
                        }
                    case "probe16":
                        {
                            var config = (Byte7ServiceConfig.Sensor16bConfig)varcfg;
                            CreateProbe16(config);
                            break;
                        }
                    case "flagprobe":
                        {
                            var config = (Byte7ServiceConfig.Sensor10bConfig)varcfg;
                            CreateFlagProbe(config);
                            break;
                        }
                    // Setters are inserted but added to neither list, so the polling task never
                    // reads them.
                    case "setter":
                        {
                            var config = (Byte7ServiceConfig.Sensor10bConfig)varcfg;
                            CreateSetter(config);
                            break;
                        }
                }
            }
            // Runs after all variables exist, so each distinct address gets exactly one
            // Fail-<address> property; for example, entries at addresses 3, 3 and 5 yield Fail-3
            // and Fail-5.
            foreach (var pr in proxies.Values)
            {
                Insert(pr.Fail, pr.Fail.Name, true);
            }
        }

        /// <summary>
        /// Lazily creates the proxy for an address; later variables at the same address reuse it
        /// and so share one Fail flag.
        /// </summary>
        IChannel<Command> GetChannel(int address)
        {
            if (!proxies.ContainsKey(address))
                proxies[address] = new ProxyChannel(channel, address);
            
            return proxies[address];
        }

        void CreateFlagProbe(Byte7ServiceConfig.Sensor10bConfig config)
        {
            var channel = GetChannel(config.Address);
            var var = new Byte7FlagProbe(
                channel, 
                config.Address,
                config.Opcode,
                config.Name, 
                config.Caption);

            vars.Add(var);

            Insert(var, true);
        }

        void CreateProbe(Byte7ServiceConfig.Sensor10bConfig config)
        {
            var channel = GetChannel(config.Address);
            var var = new Byte7Probe8(
                channel, 
                config.Address, 
                config.Opcode,
                config.Divide,
                config.Name, 
                config.Caption);

            vars.Add(var);

            Insert(var, true);
        }

        void CreateProbe16(Byte7ServiceConfig.Sensor16bConfig config)
        {
            var channel = GetChannel(config.Address);
            var var = new Byte7Probe16(
                channel,
                config.Address,
                config.OpH,
                config.OpL,
                config.Divide,
                config.DecimalPoint,
                config.Name,
                config.Caption);

            vars.Add(var);

            Insert(var, true);
        }

        void CreateLightProbe(Byte7ServiceConfig.Sensor10bConfig config)
        {
            var channel = GetChannel(config.Address);

            var var = new Byte7LightProbe(channel, 
                config.Address, 
                config.Name,
                config.Caption);

            vars.Add(var);

            Insert(var, true);
        }

        void CreateLight(Byte7ServiceConfig.LightConfig config)
        {
            var channel = GetChannel(config.Address);
            var var = new Byte7Light(
                channel, 
                config.Address, 
                config.Channel,
                config.Name,
                config.Caption,
                //values minimum=0,maximum=1022
                0, 1022, 
                10.0);

            initVars.Add(var);

            Insert(var, true);
        }

        void CreateSetter(Byte7ServiceConfig.Sensor10bConfig config)
        {
            var channel = GetChannel(config.Address);
            var var = new Byte7Setter(channel, config.Address, config.Opcode, config.Divide, config.Name, config.Caption);

            Insert(var, true);
        }
        
        void InitDevice()
        {
            var baud = cfg.Baudrate;
            var port = cfg.Port;

            SOLRENEX.Hardware.Common.IDetector<Command> det;
            // A null or empty FakeType selects the serial detector on the configured port and baud
            // rate; any other value builds a fake detector seeded with the addresses of the light
            // entries, so lights at 2 and 4 give {2, 4}.
            if (string.IsNullOrEmpty(cfg.FakeType))
                det = new SOLRENEX.Hardware.Byte7.Byte7SerialDetector(port, baud);
            else
                det = new Byte7FakeDetector(cfg.Variables.Where(v => v.Type == "light").Select(v => v.Address).ToArray());

            channel = new Byte7Device(det);

            channel.OnState += Channel_OnState;
        }

        /// <summary>
        /// Ready clears only the service flag, while either error state sets the service flag and
        /// every proxy flag; the proxy flags then clear one by one on each address's next
        /// successful Query.
        /// </summary>
        private void Channel_OnState(IModule module, ModuleState state)
        {
            switch (state)
            {
                case ModuleState.Ready:
                    Fail.Set(false);
                    break;
                case ModuleState.CommunicationError:
                case ModuleState.InitError:
                    Fail.Set(true);
                    foreach (var pr in proxies.Values)
                        pr.Fail.Set(true);
                    break;
                default:
                    break;
            }
        }

        private void InitLoop()
        {
            // Started from the constructor, so it runs before Start; LongRunning asks for a
            // dedicated thread for this blocking loop instead of a pooled worker.
            Task.Factory.StartNew(() =>
            {
                // Outer loop: rechecks every 100 ms until the channel reports Ready, and ends only
                // once the service State is Stopped.
                while (State != ModuleState.Stopped)
                {
                    if (channel.State == ModuleState.Ready)
                    {
                        // Light settings are read once per entry into Ready, so after a reconnect
                        // they are re-read before polling resumes.
                        foreach (var var in initVars)
                        {
                            // Timeouts are dropped without logging because the proxy has already
                            // set that address's Fail flag; other errors are logged and the next
                            // variable is tried.
                            try
                            {
                                var.ReadSettings();
                            }
                            catch (TimeoutException){ }
                            catch (Exception e)
                            {
                                logger.Warn(e.Message);
                            }
                        }
                        // Polls all vars round after round until the channel leaves Ready; the
                        // check inside the foreach cuts a round short instead of finishing it.
                        while (channel.State == ModuleState.Ready)
                        {
                            foreach (var var in vars)
                            {
                                if (channel.State != ModuleState.Ready)
                                    break;
                                try
                                {
                                    var.ReadValue();
                                    // The 10 ms pause follows only a successful read; a failed
                                    // read moves straight to the next variable.
                                    System.Threading.Thread.Sleep(10);
                                }
                                catch (TimeoutException){ }
                                catch (Exception e)
                                {
                                    logger.Warn(e.Message);
                                }
                            }
                        }
                    }
                    // Also runs after the inner loop exits, before the outer loop rechecks Ready
                    // and State.
                    System.Threading.Thread.Sleep(100);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Addresses one device on the shared channel: every member forwards to the inner channel,
        /// and Query also tracks this address's reachability in Fail.
        /// </summary>
        class ProxyChannel : IChannel<Command>
        {
            IChannel<Command> channel;

            int address;

            public BoolProp Fail { get; private set; }

            public ProxyChannel(IChannel<Command> channel, int address)
            {
                this.channel = channel;
                this.address = address;

                var name = "Fail-" + address.ToString();
                Fail = new BoolProp(name, false);
            }

            public string Name
            {
                get { return channel.Name; }
            }

            public ModuleState State
            {
                get { return channel.State; }
            }

            public ServiceModel.IO.ITransport Transport
            {
                get { return channel.Transport; }
            }

            public event MessageHandler<Command> OnMessage
            {
                // Handlers attach to the shared channel itself, and nothing here filters them by
                // address.
                add { channel.OnMessage += value; }
                remove { channel.OnMessage -= value; }
            }

            public event ModuleStatehandler OnState
            {
                add { channel.OnState += value; }
                remove { channel.OnState -= value; }
            }

            public Command Query(Command message)
            {
                try
                {
                    // Success clears Fail; a TimeoutException sets it and is rethrown to the
                    // caller, and any other exception passes through with Fail unchanged.
                    var res = channel.Query(message);
                    Fail.Set(false);
                    return res;
                }
                catch (TimeoutException)
                {
                    Fail.Set(true);
                    throw;
                }
            }

            public Command Query(Command message, TimeSpan timeout)
            {
                try
                {
                    // Same Fail tracking as the Query above, with a caller-supplied timeout.
                    var res = channel.Query(message, timeout);
                    Fail.Set(false);
                    return res; 
                }
                catch (TimeoutException)
                {
                    Fail.Set(true);
                    throw;
                }
            }

            public void Send(Command message)
            {
                // Send does not update Fail.
                channel.Send(message);
            }

            public void Start()
            {
                // Starting or stopping a proxy acts on the shared channel, so it affects every
                // address.
                channel.Start();
            }

            public void Stop()
            {
                channel.Stop();
            }
        }
    }
}
