/*
 * Reads a 16-bit value from a board as two queries, opH for the high byte and opL for the low
 * byte. It combines them, divides the result by divide and rounds it to ndp decimals, then
 * publishes it as this double property. A failure sets the Fail child and rethrows. After a
 * failure, the next 10 to 19 calls return without querying. Writes are refused.
 */
using System;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Byte7
{
    public class Sensor16b : Prop<double>, IReadable
    {
        public Prop<bool> Fail { get; private set; }

        protected IChannel<Command> channel;
        protected int address;
        protected int opH;
        protected int opL;
        private string caption;

        protected float divide;
        private int count;
        private int ndp;
        
        public Sensor16b(IChannel<Command> channel, int address, int opH, int opL, float divide, int ndp, string name, string caption)
            : base (name, 0)
        {
            this.channel = channel;
            this.opH = opH;
            this.opL = opL;
            this.address = address;
            this.caption = caption;

            this.divide = divide;
            this.ndp = ndp;
            Fail = new BoolProp("fail", false);
            Fail.Parent = this;

            // Starts the back-off count at 10 to 19. It matters only once Fail has been set.
            count = 10 + rnd.Next(10);
        }

        public virtual void ReadValue()
        {
            try
            {
                // Skipped calls only decrement count; when it reaches zero the next call queries
                // again and redraws count.
                if (Fail.Value && (count > 0))
                {
                    count--;
                    return;
                }
                count = 10 + rnd.Next(10);
                // read high byte
                var command = new Command(AddressType.ONE, address, opH, 0, true);
                command = channel.Query(command);
                int high = command.Answer;
                // read low byte
                command = new Command(AddressType.ONE, address, opL, 0, true);
                command = channel.Query(command);
                int low = command.Answer;
                // compute and store final value
                double val = (((high & 255) << 8) | (low & 255));
                // Example: high 0x01 and low 0xF4 combine to 500; with divide 10 and ndp 1 the
                // stored value is 50.0. Only the low 8 bits of each answer are used.
                val = Math.Round(val / divide, ndp);
                this.SetModel(val);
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
        static Random rnd = new Random();
        #endregion
    }
}
