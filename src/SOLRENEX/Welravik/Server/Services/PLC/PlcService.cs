/*
 * Builds one bus property per configured PLC variable over an IO object, which is created by
 * reflection from the type named in the config, and keeps those properties in sync with PLC
 * memory. The constructor creates the IO, inserts the Fail flag and then builds the variables.
 * Start reads every variable once and then runs a long-lived loop that rereads only the
 * auto-refresh list every 200 ms, until Stop sets the terminated event. Writes are not routed
 * through this class: each variable's Set writes to the same IO directly. plcdouble variables are
 * built last because each one wraps a register that must already be in the registers dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SOLRENEX.Hardware.PLC;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Welravik.Server.Services.PLC.Properties;

namespace SOLRENEX.Welravik.Server.Services.PLC
{
    /// <summary>
    /// The PLC on the bus: one property per PlcConfig variable, read from the PLC memory (the "r" ones, and the
    /// "states" group, every period) and written to it (the "w" ones, and the "controls" group).
    /// The memory is the fake PLC named by PlcConfig.FakePLC: no driver of a real PLC exists in the code.
    /// </summary>
    public class PlcService : Service
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(PlcService));

        /// <summary>
        /// Poll interval of the refresh loop: WaitOne returns false on timeout, so the loop reads
        /// once per period and leaves as soon as terminated is set.
        /// </summary>
        private static readonly TimeSpan Period = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// The one IO object that every variable is given at construction; Stop terminates it after
        /// the loop has finished.
        /// </summary>
        public IO plc;

        /// <summary>
        /// Set to true after a read pass throws and back to false after a pass over the list
        /// completes, so it reflects only the most recent pass.
        /// </summary>
        public BoolProp Fail = new BoolProp("Fail", false);

        private PlcConfig cfg;

        /// <summary>
        /// Every variable that has a PLC address, read once at Start so the properties begin with
        /// PLC values.
        /// </summary>
        private List<IPlcVar> vars = new List<IPlcVar>();

        /// <summary>
        /// The subset whose config has AutoRefresh set; only these are reread by the polling loop.
        /// </summary>
        private List<IPlcVar> refreshed = new List<IPlcVar>();

        private ManualResetEvent terminated = new ManualResetEvent(false);

        private Task readTask;

        /// <summary>
        /// Word registers by name, compared without case, so that a plcdouble can find its "var"
        /// target; a later variable with the same name replaces the earlier entry.
        /// </summary>
        private Dictionary<string, PlcInt> registers = new Dictionary<string, PlcInt>(StringComparer.OrdinalIgnoreCase);

        public PlcService(PoolService pool, ServiceConfig scfg, string path)
            : base(pool, scfg.Name)
        {
            cfg = (PlcConfig)scfg;
            // Type.GetType with true throws if the configured name can't be resolved; the type
            // needs a public constructor that takes the PlcConfig.
            plc = (IO)Activator.CreateInstance(Type.GetType(cfg.FakePLC, true), cfg);

            Insert(Fail, true);
            CreateVariables();
        }

        public override void Start()
        {
            // one PLC serves every server (PlcCreator): the first pool starts it
            if (State == ModuleState.READY)
                return;

            // Reset is needed so that, after a Stop has set the event, a restarted loop doesn't
            // exit on its first wait.
            terminated.Reset();
            Read(vars);
            base.Start();

            readTask = Task.Factory.StartNew(() =>
            {
                // A pass still runs to its end after Stop sets the event, which is why Stop waits
                // on the task.
                while (!terminated.WaitOne(Period))
                    Read(refreshed);
            }, TaskCreationOptions.LongRunning);
        }

        public override void Stop()
        {
            if (State != ModuleState.READY)
                return;

            // The order matters: signal the loop, wait for its current pass to end, and only then
            // terminate the IO, so no read runs against a terminated IO.
            terminated.Set();
            readTask.Wait();
            plc.Terminate();
            base.Stop();
        }

        private void Read(List<IPlcVar> list)
        {
            try
            {
                // The first variable that throws ends the pass, so the variables after it keep
                // their old values until a later pass completes.
                foreach (var var in list)
                    var.ReadFrom(plc);
                Fail.SetModel(false);
            }
            catch (Exception ex)
            {
                logger.Error("Read: {0}", ex.Message);
                Fail.SetModel(true);
            }
        }

        private void CreateVariables()
        {
            var doubles = new List<PlcConfig.DoubleVarCfg>();

            foreach (var var in cfg.Variables)
            {
                // Types not listed here fall through with no property and no error.
                switch (var.Type)
                {
                    case "plcbool":
                        Add(new PlcBool(plc, (PlcConfig.BoolVarCfg)var), var);
                        break;
                    case "plcint":
                    case "plcuint":
                        // Only "plcint" reads its word as signed; "plcuint" maps 0..65535
                        // directly.
                        var register = new PlcInt(plc, (PlcConfig.IntVarCfg)var, var.Type == "plcint");
                        registers[var.Name] = register;
                        Add(register, var);
                        break;
                    case "intinput":
                        var input = new PlcInput(plc, (PlcConfig.IntVarCfg)var);
                        // An intinput is a PlcInt, so a plcdouble can also scale it.
                        registers[var.Name] = input;
                        Add(input, var);
                        break;
                    case "plclong":
                        Add(new PlcLong(plc, (PlcConfig.IntVarCfg)var), var);
                        break;
                    case "plcarray":
                        Add(new PlcArray(plc, (PlcConfig.IntArrayVarCfg)var), var);
                        break;
                    case "plcdouble":
                        // Held back until every register exists, since a plcdouble may name a
                        // register that is declared after it.
                        doubles.Add((PlcConfig.DoubleVarCfg)var);
                        break;
                    case "light":
                    case "cal-light":
                    case "switchlight":
                        CreateLight((PlcConfig.IntVarCfg)var);
                        break;
                }
            }

            // The indexer throws KeyNotFoundException when "var" names no plcint, plcuint,
            // intinput or light register. A PlcDouble is not in vars and is never polled; it
            // follows its register through the register's change event.
            foreach (var var in doubles)
                Insert(new PlcDouble(var, registers[var.Var]), true);
        }

        private void CreateLight(PlcConfig.IntVarCfg var)
        {
            // the register is read and written, the light (percent, state) is on the bus
            var register = new PlcInt(plc, var, false);
            registers[var.Name] = register;
            Add(register, var, false);

            Property light;
            if (var.Type == "cal-light")
                light = new PlcCalibratedLight(register, var);
            else if (var.Type == "switchlight")
                light = new PlcSwitchLight(register, var);
            else
                light = new PlcLight(register, var);
            Insert(light, true);
        }

        private void Add(Property prop, PlcConfig.VariableConfig var, bool insert = true)
        {
            // The cast throws InvalidCastException for a property that doesn't implement IPlcVar;
            // every caller shown passes one that does.
            var plcVar = (IPlcVar)prop;
            vars.Add(plcVar);
            if (var.AutoRefresh)
                refreshed.Add(plcVar);
            if (insert)
                Insert(prop, true);
        }
    }
}
