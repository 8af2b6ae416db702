/*
 * A double property, named by name and starting at 0, that keeps the channel, board address,
 * opcode and divide factor for subclasses. Its child bool property "fail", parented to it, starts
 * false.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;

namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// A value written to a board opcode (value * divide)
    /// </summary>
    public class Setter : Prop<double>
    {
        public Prop<bool> Fail { get; private set; }

        protected IChannel<Command> channel;
        protected int address;
        protected int opcode;
        protected float divide;
        private string caption;

        public Setter(IChannel<Command> channel, int address, int opcode, float divide, string name, string caption)
            : base(name, 0)
        {
            this.channel = channel;
            this.address = address;
            this.opcode = opcode;
            this.divide = divide;
            this.caption = caption;
            Fail = new BoolProp("fail", false);
            Fail.Parent = this;
        }
    }
}
