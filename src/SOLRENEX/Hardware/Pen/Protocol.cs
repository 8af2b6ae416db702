/*
 * Pairs a protocol name with the single command character for it. PenProtocolDelay reads the name.
 */
namespace SOLRENEX.Hardware.Pen
{
    public class Protocol
    {
        private string name;
        private char command;

        //gets and sets
        public char Command
        {
            get{return command;}
            private set { }
        }
        public string Name
        {
            get { return name; }
            private set { }
        }

        //construct
        public Protocol(string name, char command)
        {
            this.name = name;
            this.command = command;
        }
    }
}
