/*
 * Polls one board register through the channel and publishes it twice: as this integer property,
 * and as eight boolean child properties, one per bit of the low byte. A failed query sets the fail
 * child and rethrows. While fail stays set, ReadValue skips a random 10 to 19 calls before it
 * queries the board again. ReadSettings has nothing to load.
 */
using System;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Byte7
{
    public class FlagProbe : Prop<int>, IReadable
    {
        /// <summary>
        /// Shared by every probe, so each probe draws its own back-off length from one sequence;
        /// Next(10) gives 0 to 9.
        /// </summary>
        static Random rnd = new Random();
        
        private IChannel<Command> channel;
        private int address;
        private int opcode;
        private string caption;
        private int count = 10;

        /// <summary>
        /// True after a query throws and false after a successful read; together with count it
        /// gates the back-off in ReadValue.
        /// </summary>
        private Prop<bool> Fail = new BoolProp("fail", false);

        private Prop<bool> Bit0 = new BoolProp("bit0", false);
        private Prop<bool> Bit1 = new BoolProp("bit1", false);
        private Prop<bool> Bit2 = new BoolProp("bit2", false);
        private Prop<bool> Bit3 = new BoolProp("bit3", false);
        private Prop<bool> Bit4 = new BoolProp("bit4", false);
        private Prop<bool> Bit5 = new BoolProp("bit5", false);
        private Prop<bool> Bit6 = new BoolProp("bit6", false);
        private Prop<bool> Bit7 = new BoolProp("bit7", false);

        /// <summary>
        /// This is probe to read flags
        /// </summary>
        /// <param name="channel">IChannel<Command> channel</param>
        /// <param name="address">Hardware address</param>
        /// <param name="opcode">data we query for</param>
        /// <param name="name">internal name</param>
        /// <param name="caption">caption for external access</param>
        public FlagProbe(IChannel<Command> channel, int address, int opcode,
            string name, string caption):base(name, 0)
        {
            this.channel = channel;
            this.opcode = opcode;
            this.address = address;
            this.caption = caption;
            count = 10 + rnd.Next(10);
            this.Fail.Parent = this;

            Bit0.Parent = this;
            Bit1.Parent = this;
            Bit2.Parent = this;
            Bit3.Parent = this;
            Bit4.Parent = this;
            Bit5.Parent = this;
            Bit6.Parent = this;
            Bit7.Parent = this;
        }

        public void ReadValue()
        {
            try
            {
                // Example: after a failure that left count at 12, the next 12 calls only decrement
                // it, and the 13th queries again.
                if (Fail.Value && (count > 0))
                {
                    count--;
                    return;
                }
                // The back-off is redrawn before each query attempt, so a new failure starts a
                // fresh wait of 10 to 19 calls.
                count = 10 + rnd.Next(10);
                var command = new Command(AddressType.ONE, address, opcode, 0, true);
                command = channel.Query(command);
                int flags = command.Answer;
                // Bit0 is the least significant bit, so flags 0x05 set Bit0 and Bit2. Bits above 7
                // appear only in the integer value.
                Bit0.SetModel((flags & 0x01)!=0?true:false);
                Bit1.SetModel((flags & 0x02)!=0?true:false);
                Bit2.SetModel((flags & 0x04)!=0?true:false);
                Bit3.SetModel((flags & 0x08)!=0?true:false);
                Bit4.SetModel((flags & 0x10)!=0?true:false);
                Bit5.SetModel((flags & 0x20)!=0?true:false);
                Bit6.SetModel((flags & 0x40)!=0?true:false);
                Bit7.SetModel((flags & 0x80)!=0?true:false);
                SetModel(flags);
                Fail.SetModel(false);
            }
            catch
            {
                // Rethrowing reports the failure to the caller as well as through the flag.
                Fail.SetModel(true);
                throw;
            }
        }

        public void ReadSettings()
        {
        }
    }
}
