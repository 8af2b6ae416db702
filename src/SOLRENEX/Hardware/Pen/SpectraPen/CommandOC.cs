/*
 * Pen command that sends "OC" through the SPC exchange with no data.
 */
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class CommandOC : Command
    {
        public override void Execute(SerialIO io)
        {
            // Because data is null, SendCommand sends just the two ASCII letters, with no values
            // and no trailing zero byte.
            var result = Commands.SPC(io, "OC", null);
            // Only the first decoded value is kept.
            Answer = new object[] { result[0] };
        }

        public override string ToString()
        {
            return "OC";
        }
    }
}
