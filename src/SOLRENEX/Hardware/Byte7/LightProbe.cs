/*
 * Reads a 16-bit value from a board as two queries, the high byte with opcode 3 and the low byte
 * with opcode 2, and publishes the combined value as this integer property. ReadSettings queries
 * opcodes 10 and 12 into offset and a. A failure in either method sets the Fail child and
 * rethrows. After a failure, ReadValue skips 10 to 19 calls before it queries again.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Byte7
{
    public class LightProbe : Prop<int>, IReadable
    {
        private static Random rnd = new Random();
        private IChannel<Command> channel;
        private int address;
        private string caption;
        private int offset;
        private double a;
        private int count = 10;

        public Prop<bool> Fail { get; private set; }

        public LightProbe(IChannel<Command> channel, int address, string name, string caption)
            : base(name, 0)
        {
            this.channel = channel;
            this.caption = caption;
            this.address = address;
            count = 10 + rnd.Next(10);
            Fail = new BoolProp("fail", false);
            Fail.Parent = this;
        }

        /// <summary>
        /// Every write is ignored, so the value changes only through SetModel in ReadValue.
        /// </summary>
        public override void Set(object value)
        {
        }

        public void ReadSettings()
        {
            try
            {
                var command = new Command(AddressType.ONE, address, 10, 0, true);
                command = channel.Query(command);
                offset = command.Answer;

                command = new Command(AddressType.ONE, address, 12, 0, true);
                command = channel.Query(command);
                // The answer is divided by 1000.0, so an answer of 1500 gives a = 1.5.
                a = command.Answer / 1000.0;
                Fail.SetModel(false);
            }
            catch
            {
                Fail.SetModel(true);
                throw;
            }
        }

        public void ReadValue()
        {
            try
            {
                // Example: with Fail set and count at 11, eleven calls return at once and the
                // twelfth queries the board.
                if (Fail.Value && (count > 0))
                {
                    count--;
                    return;
                }
                count = 10 + rnd.Next(10);
                // read high byte
                var command = new Command(AddressType.ONE, address, 3, 0, true);
                command = channel.Query(command);
                int high = command.Answer;

                //read low byte
                command = new Command(AddressType.ONE, address, 2, 0, true);
                command = channel.Query(command);
                int low = command.Answer;

                // Only the low 8 bits of each answer are kept: high 0x01 and low 0x2C give 0x012C
                // = 300.
                int val = (((high & 255) << 8) | (low & 255));

                Fail.SetModel(false);
                SetModel(val);
            }
            catch
            {
                Fail.SetModel(true);
                throw;
            }
        }
    }
}
