/*
 * Reads one board register with a single query and publishes it as a double, divided by divide and
 * rounded to ndp decimal places. A failure sets the Fail child and rethrows. After a failure,
 * ReadValue skips a random 10 to 19 calls before it queries again. Writes are refused.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Hardware.Common;

namespace SOLRENEX.Hardware.Byte7
{
    public class Sensor10b : Prop<double>, IReadable
    {
        public Prop<bool> Fail { get; private set; }

        protected IChannel<Command> channel;
        protected int address;
        protected int opcode;
        private string caption;
        
        protected float divide;
        private int count;
        private int ndp;

        public Sensor10b(IChannel<Command> channel, int address, int opcode, float divide, int ndp, string name, string caption)
            : base(name, 0)
        {
            this.channel = channel;
            this.opcode = opcode;
            this.address = address;
            this.caption = caption;
            this.divide = divide;
            this.ndp = ndp;
            count = 10 + rnd.Next(10);
            Fail = new BoolProp("fail", false);
            Fail.Parent = this;
        }

        public virtual void ReadValue()
        {
            try
            {
                // While Fail is set, each call only counts down; the query runs again once count
                // reaches zero.
                if (Fail.Value && (count > 0))
                {
                    count--;
                    return;
                }
                count = 10 + rnd.Next(10);
                var command = new Command(AddressType.ONE, address, opcode, 0, true);
                command = channel.Query(command);
                // Example: an answer of 523 with divide 10 and ndp 1 is stored as 52.3.
                double val = command.Answer;
                // compute and store final value
                val = Math.Round(val / divide, ndp);
                SetModel(val);
                Fail.SetModel(false);
            }
            catch
            {
                Fail.SetModel(true);
                throw;
            }
        }

        public void ReadSettings()
        {
        }

        public override void Set(object value)
        {
            // Values come only from the board, so any write throws.
            throw new NotSupportedException();
        }

        #region static
        /// <summary>
        /// Static fields are initialised before any constructor runs, so the constructor can draw
        /// the first back-off from this shared generator.
        /// </summary>
        static Random rnd = new Random();
        #endregion    
    }
}
