/*
 * Wraps each Commands exchange in a Command object, so that a processor can run it through Execute
 * and then read its Answer. Answer is a one-element array holding the string, int or byte array
 * that the exchange returns. Each class uses the base constructor's 5 second timeout unless
 * Timeout is changed, and ToString gives the two-letter command code.
 */
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen
{
    public class CommandWH : Command
    {
        public override void Execute(SerialIO io)
        {
            Answer = new object[] { Commands.WH(io, Timeout) };
        }

        public override string ToString()
        {
            return "WH";
        }
    }

    public class CommandVE : Command
    {
        public override void Execute(SerialIO io)
        {
            Answer = new object[] { Commands.VE(io, Timeout) };
        }

        public override string ToString()
        {
            return "VE";
        }
    }

    public class CommandMR : Command
    {
        private int from;
        private int to;

        /// <summary>
        /// The from/to range is passed unchanged to Commands.MR, and the timeout applies to each
        /// block separately.
        /// </summary>
        public CommandMR(int from, int to)
        {
            this.from = from;
            this.to = to;
        }

        public override void Execute(SerialIO io)
        {
            Answer = new object[] { Commands.MR(io, Timeout, from, to) };
        }

        public override string ToString()
        {
            return "MR";
        }
    }

    public class CommandME : Command
    {
        public override void Execute(SerialIO io)
        {
            // ME sets no answer, so Answer keeps its previous value, which is null for a new
            // command.
            Commands.ME(io, Timeout);
        }

        public override string ToString()
        {
            return "ME";
        }
    }

    public class CommandMS : Command
    {
        public override void Execute(SerialIO io)
        {
            Answer = new object[] { Commands.MS(io, Timeout) };
        }

        public override string ToString()
        {
            return "MS";
        }
    }

    public class CommandML : Command
    {
        public override void Execute(SerialIO io)
        {
            Answer = new object[] { Commands.ML(io, Timeout) };
        }

        public override string ToString()
        {
            return "ML";
        }
    }
}
