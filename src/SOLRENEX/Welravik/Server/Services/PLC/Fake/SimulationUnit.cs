/*
 * Holds a named integer. FakePLC.initUnit uses Name as the key into the saved state and loads
 * Value from it, and FakeEVROTEC reads Value as a simulation target.
 */
namespace SOLRENEX.Welravik.Server.Services.PLC.Fake
{
    /// <summary>
    /// Simulation object to hold data for custom F1/F2 simulations
    /// </summary>
    public class SimulationUnit
    {
        private string name;
        private int value;

        public SimulationUnit(string Name, int DefValue)
        {
            this.name = Name;
            this.value = DefValue;
        }

        public string Name
        {
            get 
            {
                return this.name;
            }
            set 
            {
                this.name = value;
            }
        }

        public int Value
        {
            get 
            {
                return this.value;
            }
            set 
            {
                this.value = value;
            }
        }
    }
}
