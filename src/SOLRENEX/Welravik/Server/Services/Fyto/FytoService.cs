/*
 * Runs a timed phase program whose JSON text is kept in the Protocol property. While it runs, the
 * configured regulators are driven on a background loop, and state is saved to disk so a running
 * program can resume after a restart. The constructor publishes status properties, builds
 * regulators from the derived config and registers program variables in the PhaseVars set that the
 * PhaseProgram writes to. Start and stop arrive as bus commands or direct calls. The program's
 * OnStart and OnEnd events update status, save state through FytoState and start or stop the
 * regulator loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System.Globalization;
using SOLRENEX.ServiceModel;
using SOLRENEX.Hardware.Common;
using SOLRENEX.Welravik.Protocol;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.Welravik.Common;
using Newtonsoft.Json.Linq;
using System.IO;

namespace SOLRENEX.Welravik.Server.Services.Fyto
{
    [XConfig(typeof(FytoConfig))]
    public class FytoService : Service
    {
        #region Fields
        public const string TypeID = "welravik";
        private static readonly ILogger logger = Logger.GetLogger(typeof(FytoService));
        #endregion 
        public FytoService(IPoolService pool, FytoConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            // Each service instance keeps its saved FytoState in its own folder named after the
            // service.
            homePath = Path.Combine(path, cfg.Name);
            if (!Directory.Exists(homePath))
            {
                Directory.CreateDirectory(homePath);                
            }

            Insert(Ready, true);
            Insert(Busy, true);
            Insert(Protocol, true);
            Insert(Position, true);
            Insert(StartTime, true);
            Insert(LogicTime, true);
            Insert(EndTime, true);
            Insert(Description, true);
            Insert(SafeMode, true);

            // The stand-by property is optional, as the null check below allows. The cast throws
            // if the named property exists but is not a BoolProp.
            StandBy = (BoolProp)pool.TryGetProperty(cfg.StandByName);

            GenerateDerived(pool, cfg);
            GenerateVariables(pool, cfg);            

            // phaseVars has already been filled by GenerateVariables when the program is created
            // around it.
            program = new PhaseProgram(phaseVars);
            program.OnProgress += program_OnProgress;
            program.OnStart += program_OnStart;
            program.OnEnd += program_OnEnd;
                        
            // Decides whether Start resumes a program that was saved as running.
            RunAtAtartup = cfg.RunAtStartup;

            SafeMode.OnChange += SafeMode_OnChange;
            if (StandBy != null)
            {
                StandBy.OnChange += StandBy_OnChange;
            }
        }
        #region Properties
        public BoolProp StandBy { get; private set; }    
        private PhaseProgram program { get; set; }
        private BoolProp Ready = new BoolProp("ready", true);
        private BoolProp Busy = new BoolProp("busy", false);
        private TextProp Protocol = new TextProp("protocol", "");
        private TextProp Position = new TextProp("position", "");
        private TextProp StartTime = new TextProp("start", "");
        private TextProp LogicTime = new TextProp("logic", "");
        private TextProp EndTime = new TextProp("end", "");
        public TextProp Description = new TextProp("description", "");
        private BoolProp SafeMode = new BoolProp("SafeMode", false);
        /// <summary>
        /// True from the program's OnStart until its OnEnd, because Busy is set in those handlers.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return Busy.Value;
            }
        }
        #endregion
        #region Variables
        string homePath;
        PhaseVars phaseVars = new PhaseVars();
        bool RunAtAtartup = true;
        #endregion

        #region Regulators
        /// <summary>
        /// Calls Regulate on every member about once a second, on a pool task, between Start and
        /// Stop. The event serves as the stop flag: set means stopped, and it begins set.
        /// </summary>
        class Regulators : List<IRegulator>
        {
            private ManualResetEvent signal = new ManualResetEvent(true);
            private TimeSpan TIMEOUT = TimeSpan.FromSeconds(1);

            public Regulators() : base() { }

            public void Start()
            {
                if (Count == 0)
                {
                    return;
                }

                // A zero wait returns false while a loop is running, because the event is reset,
                // so a second Start is ignored rather than starting another loop.
                if (!signal.WaitOne(TimeSpan.FromSeconds(0))) // Not stoped previous session
                {
                    return; // Already started
                }

                // Reset clears each regulator's need flag, so none regulates until a phase sets
                // its target again.
                this.ForEach(item => item.Reset());

                signal.Reset();
                Task.Factory.StartNew(() => regulation());
            }

            public void Stop()
            {
                if (Count == 0)
                {
                    return;
                }
                // Setting the event makes the loop's next WaitOne return true, so the loop ends
                // within about one second.
                signal.Set();
            }

            #region Private Members

            private void regulation()
            {
                // The one-second timeout both paces the loop and checks for stop: a timeout
                // returns false and triggers another round of regulation.
                while (!signal.WaitOne(TIMEOUT)) // signalled, we lose
                {
                    this.ForEach(item => item.Regulate());
                }
            }

            #endregion Private Members
        }
        Regulators regulators = new Regulators();
        #endregion Regulators

        #region Lights
        List<ILight> lights = new List<ILight>();
        #endregion Lights

        #region Value->Text(Code)
        Dictionary<int, string> CodeToText = new Dictionary<int, string>();
        #endregion
        /// <summary>
        /// Only start and stop are handled here; every other command goes to the base service.
        /// </summary>
        public override void Execute(Message pck)
        {
            switch (pck.Command)
            {
                case FytoCommand.FytoStart:
                    StartProtocol(pck);
                    return;
                case FytoCommand.FytoStop:
                    StopProtocol(pck);
                    return;
            }
            base.Execute(pck);
        }
        #region GenerateVariables
        /// <summary>
        /// Each derived entry's Type selects the regulator class, and the entry is cast to the
        /// matching config subtype. Each regulator joins the loop and is published under its
        /// configured name. An unknown type throws and aborts construction.
        /// </summary>
        private void GenerateDerived(IPoolService pool, FytoConfig cfg)
        {
            foreach (var var in cfg.DerivedVars)
            {
                string type = var.Type;

                if (type == PIDRegulator.ID)
                {
                    PIDRegulator reg = new PIDRegulator(pool, (FytoConfig.PidRegulator)var);
                    regulators.Add(reg);                    
                    Insert(reg, var.Name, true);
                    continue;
                }
                if (type == LightRegulator.ID)
                {
                    LightRegulator reg = new LightRegulator(pool, (FytoConfig.LightLedRegulator)var);
                    regulators.Add(reg);                    
                    Insert(reg, var.Name, true);
                    continue;
                }
                if (type == LightRegulatorEx.ID)
                {
                    LightRegulatorEx reg = new LightRegulatorEx(pool, (FytoConfig.LightLedRegulatorEx)var);
                    regulators.Add(reg);                    
                    Insert(reg, var.Name, true);
                    continue;
                }

                throw new Exception(string.Format("Unknown derived type:{0}", type));
            }
        }
        private void GenerateVariables(IPoolService pool, FytoConfig cfg)
        {
            GenerateProgramVars(pool, cfg);
            GenerateVars(pool, cfg);
            GenerateControls(pool, cfg);
        }

        /// <summary>
        /// Each property is published under its alias, or under its own name when no alias is
        /// given, and is registered in phaseVars under that same name for the protocol to address.
        /// Properties that already implement IPhaseVar, as the regulator classes here do, are used
        /// directly; others are wrapped in PropertyVar. Lights are collected for stand-by and safe
        /// mode.
        /// </summary>
        private void GenerateProgramVars(IPoolService pool, FytoConfig cfg)
        {
            foreach (var var in cfg.ProgramVars)
            {
                string name = var.Name;
                string alias = var.Alias;                                

                var prop = pool.GetProperty(name);
                alias = string.IsNullOrEmpty(alias) ? prop.Name : alias;
                Insert(prop, alias, true);

                var pvar = prop as IPhaseVar ?? new PropertyVar(prop);
                phaseVars.Add(alias, pvar);

                if (prop is ILight)
                {
                    lights.Add((ILight)prop);
                }
            }
        }
        /// <summary>
        /// These are published but are not added to phaseVars, so the program cannot write them.
        /// Lights among them are still collected.
        /// </summary>
        private void GenerateVars(IPoolService pool, FytoConfig cfg)
        {
            foreach (var var in cfg.Vars)
            {
                string name = var.Name;
                string alias = var.Alias;

                var prop = pool.GetProperty(name);                
                alias = (string.IsNullOrEmpty(alias)) ? prop.Name : var.Alias;
                Insert(prop, alias, true);
                if (prop is ILight)
                {
                    lights.Add((ILight)prop);
                }
            }
        }
        /// <summary>
        /// Controls are only published: they are neither added to phaseVars nor collected as
        /// lights.
        /// </summary>
        private void GenerateControls(IPoolService pool, FytoConfig cfg)
        {
            foreach (var var in cfg.Controls)
            {
                string name = var.Name;
                string alias = var.Alias;

                var prop = pool.GetProperty(name);

                alias = (string.IsNullOrEmpty(alias)) ? prop.Name : var.Alias;
                Insert(prop, alias, true);                
            }
        }
        #endregion GenerateVariables
        #region Program Metods

        /// <summary>
        /// Shows the program's current position time in invariant format, set asynchronously.
        /// </summary>
        void program_OnProgress(DateTime time)
        {
            Position.SetModelAsync(time.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Returns all status properties to idle. State is saved only when save is true; the flag
        /// starts true and is set by each StopProtocol call. Because Stop passes false, shutting
        /// down leaves the Running flag written at start on disk, which lets Start resume the
        /// program later. Errors are logged with their message only.
        /// </summary>
        void program_OnEnd(ProgramStatus status, string txt)
        {
            logger.Debug("Welravik program end ....");

            try
            {
                //Stop the regulators: must by called first to let they to use Bool and Run variables
                regulators.Stop();

                Busy.SetModel(false);
                StartTime.SetModel("");
                LogicTime.SetModel("");
                Position.SetModel("");
                EndTime.SetModel("");                

                if (save)
                {
                    GetState().Save();
                }                
            }
            catch (Exception exc)
            {
                logger.Error(exc.Message);
            }
            logger.Info("Welravik program end");
        }
        void program_OnStart(DateTime logic, DateTime start)
        {
            // Busy and the times are set before the try block, so they stay set even if the code
            // below fails.
            Busy.SetModel(true);
            StartTime.SetModel(start.ToString(CultureInfo.InvariantCulture));
            LogicTime.SetModel(logic.ToString(CultureInfo.InvariantCulture));

            try
            {
                // int.MaxValue repeats means endless, shown as "Infinity". Otherwise the end is
                // logic plus repeats times one cycle: a 24 h cycle repeated 3 times from logic
                // 06:00 ends three days later at 06:00.
                if (program.RepeatCount == int.MaxValue)
                {
                    EndTime.SetModel("Infinity");
                }
                else
                {
                    TimeSpan sum = TimeSpan.FromSeconds(program.RepeatCount * program.GetDuration().TotalSeconds);
                    EndTime.SetModel((logic + sum).ToString(CultureInfo.InvariantCulture));
                }

                // Saves Running as true, which allows a later service Start to resume the program.
                GetState().Save();            
                
                //Start the regulators: must by called last to let they to use Bool and Run variables
                regulators.Start();
            }
            catch (Exception exc)
            {
                logger.Error(exc.Message);
            }
        }
        #endregion
        #region Protocol Commands

        // StartProtocol
        // string <- msg[date and time of start]
        protected void StartProtocol(Message msg)
        {
            DateTime time;
            if (!DateTime.TryParse(msg.GetArgument<string>(0), CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                time = DateTime.Now;
            }
            logger.Info("Starting protocol on demand client");
            StartProtocol(time);
            var resp = MessageBuilder.Create(msg, ErrorCode.OK);
            Send(resp);            
        }

        // StopProtocol
        protected void StopProtocol(Message msg)
        {
            logger.Info("Stoping protocol on demand client");
            StopProtocol(true);
            var resp = MessageBuilder.Create(msg, ErrorCode.OK);
            Send(resp);
        }        

        public void StartProtocol(DateTime time)
        {   
            // The program is rebuilt from the stored Protocol text on every start. JObject.Parse
            // throws on text that is not a JSON object, including an empty string.
            JObject json = JObject.Parse(Protocol.Value);        
            program.ReadFrom(json);
            program.Start(time);
            logger.Info("welravik.StartProtocol -> OK");
        }
        public void StartProtocol(DateTime time, string protocol)
        {
            // Stores the new text in Protocol first, then starts exactly as the one-argument
            // overload does.
            Protocol.Set(protocol);
            JObject json = JObject.Parse(Protocol.Value);
            program.ReadFrom(json);
            program.Start(time);
            logger.Info("welravik.StartProtocol -> OK");
        }
        public void StopProtocol(bool save)
        {
            // Kept for program_OnEnd, which decides from this flag whether to save state.
            this.save = save;
            program.Stop();
            logger.Info("welravik.StopProtocol -> OK");
        }

        private bool save = true;
        #endregion
        /// <summary>
        /// Restores the saved protocol and description, skipping empty values. If a program was
        /// saved as running and RunAtStartup is set, it restarts with the current time rather than
        /// the saved start.
        /// </summary>
        public override void Start()
        {
            FytoState state = new FytoState(homePath);
            state.Load();

            if (!string.IsNullOrEmpty(state.Protocol))
            {
                Protocol.SetModel(state.Protocol);
            }
            if (!string.IsNullOrEmpty(state.Description))
            {
                Description.SetModel(state.Description);
            }
            if ( (!string.IsNullOrEmpty(state.Protocol)) && (RunAtAtartup) && state.Running)
            {
                StartProtocol(DateTime.Now);
            }

            // Handlers are attached only after restoring, so the restored values cannot trigger
            // them; every later edit of either property saves state.
            Protocol.OnChange += Protocol_OnChange;
            Description.OnChange += Description_OnChange;
            
            base.Start();
        }        
        public override void Stop()
        {   
            // A running program is stopped without saving, so the saved state still says running
            // for the next Start.
            if (Busy.Value)
            {
                StopProtocol(false);
            }
            base.Stop();
            logger.Info("Welravik stoped");
        }
        /// <summary>
        /// Only detaches the program's event handlers.
        /// </summary>
        public override void Dispose()
        {
            program.OnProgress -= program_OnProgress;
            program.OnStart -= program_OnStart;
            program.OnEnd -= program_OnEnd;
        }
        /// <summary>
        /// Builds a snapshot of the current values; calling Save on it writes them to the home
        /// folder.
        /// </summary>
        private FytoState GetState()
        {
            return new FytoState(homePath)
            {
                Running = Busy.Value,
                Protocol = Protocol.Value,
                Description = Description.Value
            };
        }
        void Description_OnChange(Property prop)
        {
            try
            {
                GetState().Save();
            }
            catch (Exception exc)
            {
                logger.Error(exc.ToString());
            }
        }
        void Protocol_OnChange(Property prop)
        {
            try
            {
                GetState().Save();
            }
            catch (Exception exc)
            {
                logger.Error(exc.ToString());
            }            
        }
        /// <summary>
        /// Returns a folder under the system temp path named after the service, with spaces and
        /// control characters replaced by '_' ("Room 2" becomes "Room_2"). The folder is created if
        /// it is missing.
        /// </summary>
        string GetTempPath()
        {
            string temp = System.IO.Path.GetTempPath();
            StringBuilder builder = new StringBuilder(Name);
            for (int i = 0; i < builder.Length; i++)
            {
                if (builder[i] <= ' ')
                {
                    builder[i] = '_';
                }
            }
            temp = System.IO.Path.Combine(temp, builder.ToString());
            if (!Directory.Exists(temp))
            {
                Directory.CreateDirectory(temp);
            }            
            return temp;
        }     
        private void StandBy_OnChange(Property prop)
        {
            // Entering stand-by switches every collected light off; leaving stand-by does nothing
            // to them.
            if (StandBy.Value)
            {
                foreach (var light in lights)
                {
                    light.State.Set(false);
                }
            }
        }
        private void SafeMode_OnChange(Property prop)
        {
            // Both turning safe mode on and turning it off are passed on to every collected light.
            if (SafeMode.Value)
            {
                logger.Info("Safe Mode Start");
                foreach (var light in lights)
                {
                    light.StartSafeMode();
                }
            }
            else
            {
                logger.Info("Safe Mode Stop");
                foreach (var light in lights)
                {
                    light.StopSafeMode();
                }
            }
        }
    }

    // A pool property (a PLC setpoint, a plain Prop) that a protocol writes to
    class PropertyVar : IPhaseVar
    {
        private Property prop;
        public PropertyVar(Property prop)
        {
            this.prop = prop;
        }
        /// <summary>
        /// Passes the value to the property unchanged; any conversion is left to the property.
        /// </summary>
        public void Set(object value)
        {
            prop.Set(value);
        }
        public string GetName()
        {
            return prop.Name;
        }
    }

    /// <summary>
    /// A LED regulator that the loop drives only after a phase has set its target since the last
    /// Reset. Set raises the need flag and the regulator loop's Start clears it, so a program that
    /// never sets this target leaves it idle.
    /// </summary>
    class LightRegulator : LedRegulator, IPhaseVar, IRegulator
    {
        public const string ID = "light-led";
        public LightRegulator(IPoolService pool, FytoConfig.LightLedRegulator cfg)
            : base(cfg.Name, pool.GetProperty(cfg.Input), pool.GetProperty(cfg.Output), cfg.Min, cfg.Max, cfg.Kp, cfg.Ki, cfg.Kd, cfg.Limit)
        {
        }
        #region IPhaseVar

        public string GetName()
        {
            return base.Name;
        }
        private bool need = false;
        public void Reset()
        {
            need = false;
        }

        #endregion IPhaseVar
        #region IRegulator        

        public override void Set(object value)
        {
            need = true;
            base.Set(value);
        }
        public override void Regulate()
        {
            if (need)
            {
                base.Regulate();
            }
        }
        #endregion IRegulator
    }
    /// <summary>
    /// Follows the same need-flag rule as LightRegulator, but wraps a PID regulator without a limit
    /// argument.
    /// </summary>
    class PIDRegulator : PidRegulator, IPhaseVar, IRegulator
    {
        public const string ID = "pid";
        public PIDRegulator(IPoolService pool, FytoConfig.PidRegulator cfg)
            : base(cfg.Name, pool.GetProperty(cfg.Input), pool.GetProperty(cfg.Output), cfg.Min, cfg.Max, cfg.Kp, cfg.Ki, cfg.Kd)
        {
        }
        #region IPhaseVar

        public string GetName()
        {
            return base.Name;
        }
        private bool need = false;
        public void Reset()
        {
            need = false;
        }

        #endregion IPhaseVar
        #region IRegulator        

        public override void Set(object value)
        {
            need = true;
            base.Set(value);
        }
        public override void Regulate()
        {
            if (need)
            {
                base.Regulate();
            }
        }
        #endregion IRegulator
    }
}
