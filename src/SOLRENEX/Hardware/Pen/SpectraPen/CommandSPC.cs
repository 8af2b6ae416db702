/*
 * Pen command that sends any SPC command code with encoded data values. It returns all of the
 * decoded answer values.
 */
using System;
using SOLRENEX.ServiceModel.IO.Serial;

namespace SOLRENEX.Hardware.Pen.SpectraPen
{
    public class CommandSPC : Command
    {
        private String command;
        private object[] data;
        
        public CommandSPC(String command, object[] data, Commands.Progress progress = null) 
            : base(TimeSpan.FromSeconds(20))
        {
            this.command = command;
            this.data = data;
        }

        #region Command Members

        public override void Execute(SerialIO io)
        {
            // Answer receives the whole answer array, including any Error values.
            Answer = Commands.SPC(io, command, data);
        }

        public override string ToString()
        {
            return "SPC";
        }

        #endregion
    }
}
