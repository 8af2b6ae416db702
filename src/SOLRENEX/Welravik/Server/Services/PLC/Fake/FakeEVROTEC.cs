/*
 * Simulates climate readings for two zones, F1 and F2, on a fake PLC. The constructor loads a
 * target temperature (default 20) and humidity (default 50) from the saved state, binds the zone
 * variables by name, and starts a background loop. Every 100 ms the loop moves each zone's
 * T_Actual and Rh_Actual one step toward those targets. It then moves that zone's four Temperature
 * readings toward the zone's T_Actual, so the readings trail the zone value.
 */
using SOLRENEX.Hardware.PLC.Fake;
using SOLRENEX.Utils;
using SOLRENEX.Hardware.PLC;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Welravik.Server.Services.PLC.Fake.UserControls;

namespace SOLRENEX.Welravik.Server.Services.PLC.Fake
{
    class FakeEVROTEC : FakePLC
    {
        Prop<short> F1_T_Actual;
        Prop<short> F1_Rh_Actual;
        
        Prop<short> F1_Temperature1;
        Prop<short> F1_Temperature2;
        Prop<short> F1_Temperature3;
        Prop<short> F1_Temperature4;

        Prop<short> F2_T_Actual;
        Prop<short> F2_Rh_Actual;

        Prop<short> F2_Temperature1;
        Prop<short> F2_Temperature2;
        Prop<short> F2_Temperature3;
        Prop<short> F2_Temperature4;

        /// <summary>
        /// Targets for the loop, loaded from the saved state under the keys "temperature" and
        /// "humidity".
        /// </summary>
        SimulationUnit humidity;
        SimulationUnit temperature;

        public FakeEVROTEC(PlcConfig cfg)
            : base(cfg)
        {
            temperature = initUnit("temperature", 20);
            humidity = initUnit("humidity", 50);

            // GetVariable throws if a name is missing from the PLC config, so construction fails
            // unless all these variables are configured.
            F1_T_Actual = GetVariable<short>("F1.T_Actual");
            
            F1_Temperature1 = GetVariable<short>("F1.Temperature1");
            F1_Temperature2 = GetVariable<short>("F1.Temperature2");
            F1_Temperature3 = GetVariable<short>("F1.Temperature3");
            F1_Temperature4 = GetVariable<short>("F1.Temperature4");

            F2_T_Actual = GetVariable<short>("F2.T_Actual");

            F2_Temperature1 = GetVariable<short>("F2.Temperature1");
            F2_Temperature2 = GetVariable<short>("F2.Temperature2");
            F2_Temperature3 = GetVariable<short>("F2.Temperature3");
            F2_Temperature4 = GetVariable<short>("F2.Temperature4");

            F1_Rh_Actual = GetVariable<short>("F1.Rh_Actual");
            F2_Rh_Actual = GetVariable<short>("F2.Rh_Actual");

            // The loop ends when Terminate sets stopped; LongRunning asks for a dedicated thread
            // for this endless poll.
            Task.Factory.StartNew(Simulate, TaskCreationOptions.LongRunning);
        }

        public override UserControl CreateControls()
        {
            return new EVROTECFakeControl(cfg, this);
        }

        void Simulate()
        {
            // WaitOne returns false after the 100 ms timeout and true once stopped is set.
            while (!stopped.WaitOne(100))
            {
                simulateUnits(temperature.Value, F1_T_Actual);
                simulateUnits(temperature.Value, F2_T_Actual);
                simulateUnits(humidity.Value, F1_Rh_Actual);
                simulateUnits(humidity.Value, F2_Rh_Actual);

                // These calls run after the zone values are stepped, so sensors chase the value
                // from the same tick. For example, with T_Actual 22 and Temperature1 at 20,
                // Temperature1 becomes 21.
                simulateUnits(F1_T_Actual.Value, F1_Temperature1);
                simulateUnits(F1_T_Actual.Value, F1_Temperature2);
                simulateUnits(F1_T_Actual.Value, F1_Temperature3);
                simulateUnits(F1_T_Actual.Value, F1_Temperature4);

                simulateUnits(F2_T_Actual.Value, F2_Temperature1);
                simulateUnits(F2_T_Actual.Value, F2_Temperature2);
                simulateUnits(F2_T_Actual.Value, F2_Temperature3);
                simulateUnits(F2_T_Actual.Value, F2_Temperature4);
            }
        }
    }
}
