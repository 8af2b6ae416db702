using SOLRENEX.Utils;
using SOLRENEX.Hardware.PLC.Fake;
using SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls;
using System.Collections.Generic;
using SOLRENEX.Hardware.PLC;
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Linq;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake
{
    /// <summary>
    /// Config file for fake plc 
    /// stores settings in App.DataPath
    /// </summary>
    public class ConfigFile : ValueConfig
    {
        /// <summary>
        /// Read once, when the type is first used.
        /// </summary>
        private static readonly string DEFAULT_PATH_PREFIX = App.DataPath;
        private const string DEFAULT_PATH_POSTFIX  = ".config";
        ///Path of the config file
        private readonly string filePath;

        /// <summary>
        /// Instantiate a config file with the fakeName
        /// </summary>
        /// <param name="fakeName"> The name of the fakePlc </param>
        public ConfigFile(string fakeName)
        {
            filePath = GetFilePath(fakeName);
        }

        /// <summary>
        /// Write the contents of the file to the configfile
        /// </summary>
        public void Write ()
        {
            Write(filePath);
        }

        /// <summary>
        /// Read the contents of the configFile 
        /// </summary>
        public void Read()
        {
            // With no file the state starts empty. GetVariable and initUnit then fill in defaults.
            if(File.Exists(filePath))
                Read(filePath);
        }
        /// <summary>
        /// Return the name of the file to be created or accessed
        /// </summary>
        /// <param name="fakeName"> The name of the fake</param>
        /// <returns></returns>
        private string  GetFilePath( string fakeName)
        {
            // Keeps the text before the first comma, then its last dot-separated part.
            // "Ns.Sub.FakeX, Asm" becomes "FakeX.config" under App.DataPath.
            var fileName = fakeName.Split(',');
            if(fileName.Length > 0)
                fileName = fileName[0].Split('.');
            return Path.Combine(DEFAULT_PATH_PREFIX , fileName[ fileName.Length - 1] + DEFAULT_PATH_POSTFIX);
        }
    }

    /// <summary>
    /// Base class for Fake Plcs
    /// </summary>
    public class FakePLC : FakeIO
    {
        /// <summary>
        /// Simulation units to hold data for Humidity, Temperature and CO2
        /// </summary>
        private class Units
        {
            public const string TEMPERATURE = "t";
            public const string HUMIDITY    = "rh";
            public const string CO2         = "co2";
        }

        protected Random rnd = new Random();
        protected PlcConfig cfg;
        protected ConfigFile state;

        private Dictionary<string, object> cache =
          new Dictionary<string, object>();

        protected FakeIO io;

        protected ManualResetEvent stopped = new ManualResetEvent(false);

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="cfg"></param>
        public FakePLC(PlcConfig cfg)
        {
            io = this;
            this.cfg = cfg;
            // cfg.FakePLC names the state file.
            state = new ConfigFile(cfg.FakePLC);
            state.Read();          
            // This runs inside the base constructor, before any derived constructor body. It may
            // only use cfg and state.
            trySimulate();
        }

        /// <summary>
        /// Get a handle to the Variable
        /// Returns null if the variable is not available on current fake Plc
        /// </summary>
        /// <typeparam name="T"> Type of the variable e.g PlcBool, PlcInt etc..</typeparam>
        /// <param name="name"> Name of the variable </param>
        /// <returns>A handle to the variable</returns>
        public Prop<T> TryGetVariable<T>(string name)
        {
            try { return GetVariable<T>(name); }
            catch { return null; }
        } 

        /// <summary>
        /// Get a handle to the Variable
        /// Throws exception if the required variable is not available in the current context
        /// </summary>
        /// <typeparam name="T"> Type of the variable e.g PlcBool, PlcInt etc..</typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public Prop<T> GetVariable<T>( string name ) {
            object temp = null;
            // Gives one Prop per name, so all callers share one instance and one OnWrite handler.
            // Asking for the same name with another type throws.
            if (cache.ContainsKey(name))
            {
                if (!(cache[name] is Prop<T>))
                        throw new Exception("Variable with the same name exist as different type");
                return (Prop<T>)(cache[name]);
            }   else {
                var cfg = this.cfg.Variables.FirstOrDefault(item => item.Name == name);
                if (cfg == null) throw new Exception("Variable does not exist in cfg");
                // plcbool maps to BoolProp; plcint, plcuint and intinput map to IntProp; light
                // maps to LightProp. Other types throw.
                if (cfg.Type == "plcbool") {
                    var boolCfg = (PlcConfig.BoolVarCfg)cfg;
                    temp = new BoolProp( this, boolCfg.Name,  boolCfg.Address, boolCfg.Bit);
                } else if (cfg.Type == "plcint" || cfg.Type == "plcuint" || cfg.Type == "intinput") {
                    var intCfg = (PlcConfig.IntVarCfg)cfg;
                    temp = new IntProp( this, intCfg.Name, intCfg.Address);
                } else if (cfg.Type == "light") {
                    var intCfg = (PlcConfig.IntVarCfg)cfg;
                    temp = new LightProp(this, cfg.Name, intCfg.Address, intCfg.Min, intCfg.Max);
                }
                if (temp == null) throw new Exception( "Unknown type in cfg");
                var result = (Prop<T>)temp;
                if (result == null) throw new Exception("Wrong result type");
                // Locked because simulation threads write through OnWrite, and Terminate saves
                // under the same lock.
                lock (state)
                {
                    // First use stores default(T).ToString(), for example "0" for short.
                    if ( state.TryGet( result.Name ) == null  )
                        state.Set( result.Name, default(T).ToString() );
                    result.InitFrom( state[result.Name] );
                }
                // Every write is copied into state. The file itself is written only in Terminate.
                result.OnWrite += (varName, value) => { lock (state) state[name] = value.ToString(); };
                cache[name] = result;
                return result;
            }
        }

        /// <summary>
        /// Terminate the connection. Write contents to configfile
        /// </summary>
        public override void Terminate()
        {
            // Loops stop at their next wait. The file is written once, here.
            stopped.Set();
            lock (state) state.Write();
        }

        /// <summary>
        /// Create the User control with the variable handlers to run the fake plc
        /// </summary>
        /// <returns> A handle to the user control</returns>
        public override UserControl CreateControls()
        {
            return new FakeControl(cfg, this);
        }

        /// <summary>
        /// Moves one step toward the target per call, then jitters by -1, 0 or +1 once equal, since
        /// Next's upper bound is exclusive. With target 20 and actual 19, the step reaches 20 and
        /// the jitter in the same call gives 19, 20 or 21.
        /// </summary>
        protected void simulateUnits(int value, Prop<short> x_Actual)
        {
            if (x_Actual.Value < value)
            {
                x_Actual.Value += 1;
            }

            if (x_Actual.Value > value)
            {
                x_Actual.Value -= 1;
            }

            if (x_Actual.Value == value)
            {
                x_Actual.Value = (short)(value + rnd.Next(-1, 2));
            }
        }

        /// <summary>
        /// Get the Simulation Properties based on t, rh, and co2
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="tempActuals"></param>
        /// <param name="tempSets"></param>
        private void getSimProperties(string unit, List<Prop<short>> tempActuals, List<Prop<short>> tempSets)
        {
            // The suffix match ignores case, for example "F1.T_Actual" against "t_actual".
            var Actuals = cfg.Variables
                        .Where(x => x.Name.ToLower().EndsWith(unit + "_actual"))
                        .ToList();
            var Sets = cfg.Variables
                        .Where(x => x.Name.ToLower().EndsWith(unit + "_set"))
                        .ToList();

            // Actuals and sets pair by position in config order. The nth actual follows the nth
            // set. If the counts differ, both lists stay empty.
            if (Actuals != null && Sets != null && Actuals.Count == Sets.Count)
            {
                foreach (var item in Actuals)
                {
                    // GetVariable throws rather than returning null. A match that is not short
                    // aborts the constructor.
                    var res = GetVariable<short>(item.Name);
                    if (res != null)
                        tempActuals.Add(res);
                }

                foreach (var item in Sets)
                {
                    var res = GetVariable<short>(item.Name);
                    if (res != null)
                        tempSets.Add(res);
                }
            }
        }

        /// <summary>
        /// Simulate units if there is something to simulate e.g t, rh and co2
        /// </summary>
        private void trySimulate()
        {
            List<Prop<short>> tSets = new List<Prop<short>>();
            List<Prop<short>> tActuals = new List<Prop<short>>();
            getSimProperties(Units.TEMPERATURE, tActuals, tSets);


            List<Prop<short>> rhSets = new List<Prop<short>>();
            List<Prop<short>> rhActuals = new List<Prop<short>>();
            getSimProperties(Units.HUMIDITY, rhActuals, rhSets);

            List<Prop<short>> co2Sets = new List<Prop<short>>();
            List<Prop<short>> co2Actuals = new List<Prop<short>>();
            getSimProperties(Units.CO2, co2Actuals, co2Sets);

            // Checking the sets is enough, because sets are only filled together with an equal
            // number of actuals.
            if (tSets.Count == 0 && rhSets.Count == 0 && co2Sets.Count == 0)
                return;
            Task.Factory.StartNew(() =>
            {
                while (!stopped.WaitOne(100))
                {
                    simulateUnit(tActuals, tSets);
                    simulateUnit(rhActuals, rhSets);
                    simulateUnit(co2Actuals, co2Sets);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Simulate change in sets and actuals for specificUnit
        /// </summary>
        private void simulateUnit(List<Prop<short>> actuals, List<Prop<short>> sets)
        {
            if (actuals.Count != sets.Count)
                return;

            for (var i = 0; i < sets.Count; i++)
                simulateUnits(sets[i].Value, actuals[i]);
        }

        /// <summary>
        /// Initialize a simulation unit object
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defVal"></param>
        /// <returns></returns>
        protected SimulationUnit initUnit(string name, int defVal)
        {
            var unit = new SimulationUnit(name, defVal);
            if(state.TryGet(unit.Name) == null)
                state.Set(unit.Name, unit.Value);
            int val;
            // Stored text that is not an integer leaves the default value.
            if(Int32.TryParse(state[unit.Name], out val))
                unit.Value = val;

            return unit;
        }
    }
}
