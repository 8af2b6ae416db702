/*
 * Byte7 sensor wrappers bind the generic light, 10-bit, 16-bit, flag and setter sensor classes to
 * a Byte7 command channel. Each wrapper gets a TypeID string that matches a key in
 * Byte7ServiceConfig's variable type table. Every wrapper's ToString renders the current value
 * returned by Get(). Only the setter adds behaviour: it scales a written value by its divide
 * factor, sends it to the PLC as a Command, and then mirrors the result into its own model and
 * Fail flag.
 */
using System;
using SOLRENEX.Hardware.Byte7;
using SOLRENEX.ServiceModel;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils;
using SOLRENEX.ServiceModel.MsgBus.Server;

namespace SOLRENEX.Welravik.Server.Services.Byte7
{
    class Byte7LightProbe : LightProbe
    {
        public new const string TypeID = "lightprobe";

        public Byte7LightProbe(IChannel<Command> channel, int address, string name, string caption)
            : base(channel, address, name, caption)
        {
        }
        public override string ToString()
        {
            return this.Get().ToString();
        }

    }
    class Byte7Probe8 : Sensor10b
    {
        public new const string TypeID = "probe";

        /// <summary>
        /// Passes a fixed 1 in the argument slot where Byte7Probe16 passes its ndp value.
        /// </summary>
        public Byte7Probe8(IChannel<Command> channel, int address, int opcode, float divide, string name, string caption)
            : base(channel, address, opcode, divide, 1, name, caption)
        {
        }
        public override string ToString()
        {
            return this.Get().ToString();
        }
    }
    class Byte7Probe16 : Sensor16b
    {
        public new const string TypeID = "probe16";

        public Byte7Probe16(IChannel<Command> channel, int address, int opH, int opL, float divide, int ndp, string name, string caption)
            : base(channel, address, opH, opL, divide, ndp, name, caption)
        {
        }
        public override string ToString()
        {
            return this.Get().ToString();
        }
    }

    class Byte7FlagProbe : FlagProbe
    {
        public new const string TypeID = "flagprobe";

        public Byte7FlagProbe(IChannel<Command> channel, int address, int opcode, string name, string caption)
            : base(channel, address, opcode, name, caption)
        {
        }
        public override string ToString()
        {
            return this.Get().ToString();
        }
    }

    class Byte7Setter : Setter
    {
        public const string TypeID = "setter";

        public Byte7Setter(IChannel<Command> channel, int address, int opcode, float divide, string name, string caption)
            : base(channel, address, opcode, divide, name, caption)
        {
        }
        public override string ToString()
        {
            return this.Get().ToString();
        }

        /// <summary>
        /// Scales and rounds the value before sending it: for example, 21.46 with divide 10 gives
        /// Math.Round(214.6) = 215. The unscaled double becomes the model. The model and the Fail
        /// flag change only after Send returns.
        /// </summary>
        public override void Set(object value)
        {
            try
            {
                double v = System.Convert.ToDouble(value);
                int val = (int)Math.Round(v * this.divide);
                Command cmd = new Command(SOLRENEX.Hardware.Byte7.AddressType.Plc, this.address, this.opcode, val, false);
                this.channel.Send(cmd);
                this.SetModel(v);
                this.Fail.SetModel(false);
            }
            catch
            {
                // Any conversion or send failure marks Fail and is rethrown, so the caller still
                // sees the error while the model keeps its previous value.
                this.Fail.SetModel(true);
                throw;
            }
        }

        int ValueToInt(double value)
        {
            return (int)Math.Round(value * this.divide);
        }
        double IntToValue(int value)
        {
            // Rounds to one decimal place; for example, 215 with divide 10 gives 21.5.
            return Math.Round((double)(value / this.divide), 1);
        }

    }
}
