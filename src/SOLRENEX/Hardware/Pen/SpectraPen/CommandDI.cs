/*
 * Pen command that sends "DI" and returns the device's reply string.
 */
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class CommandDI : Command
    {
        #region Command Members

        public override void Execute(SerialIO io)
        {
            // Uses the Timeout stored on the command, which PenProcessor.Query sets.
            var answer = Commands.DI(io, Timeout);
            // Wraps the string in a one-element Answer, which is the shape SpectraPenChannel
            // expects.
            Answer = new object[] { answer };
        }

        public override string ToString()
        {
            return "DI";
        }

        #endregion

    }
}
