/*
 * Client-side mirrors of server properties, each bound to one IService and one name. Set converts
 * and adjusts a value, sends it as a SET_VAR query and throws if the reply carries an error, but
 * it never changes the local value itself. The local value changes only in Receive, which takes
 * REFRESH messages from service.OnMessage whose first payload item matches the property name,
 * converts the second item and stores it with SetModel. Refersh asks the server for the current
 * value by sending a REFRESH query.
 */
using System;

namespace SOLRENEX.ServiceModel.MsgBus.Client
{
    using Server;

    public class Property<T> : Prop<T>
    {
        private IService service;

        public Property(IService service, string name, T init) : base(name, init)
        {
            this.service = service;
            // Each instance subscribes in its constructor and nothing here unsubscribes, so every
            // property sees every message the service raises.
            service.OnMessage += Receive;
        }

        public override void Set(object value)
        {
            var newValue = Convert(value);
            newValue = AdjustValue(newValue);

            var msg = MessageBuilder.CreateQuery(service.ServiceID, service.ChannelID, ServiceCommand.SET_VAR, Name, newValue);
            var res = service.Query(msg);
            if (res.Error != ErrorCode.OK)
            {
                // Server error replies carry the exception text as the first payload item, which
                // becomes the text of this exception.
                throw new Exception(string.Format("Set {0} : {1}", Name, (string)res.Payload[0]));
            }
        }

        public override void SetModel(T value)
        {
            Value = value;
            InvokeChange();
        }

        public void Refersh()
        {
            var msg = MessageBuilder.CreateQuery(service.ServiceID, service.ChannelID, ServiceCommand.REFRESH, Name);
            var res = service.Query(msg);
            if (res.Error != ErrorCode.OK)
            {
                throw new Exception(string.Format("Refresh {0} : {1}", Name, (string)res.Payload[0]));
            }
        }

        private void Receive(Message message)
        {
            if (message.Error != ErrorCode.OK)
                return;

            if (message.Command != ServiceCommand.REFRESH)
                return;

            // The comparison ignores case, as the server's property list does; REFRESH messages
            // for other names are dropped.
            if (!((string)message.Payload[0]).Equals(Name, StringComparison.OrdinalIgnoreCase))
                return;

            var value = message.Payload[1];
            var v = Convert(value);
            SetModel(v);
        }
    }

    public class BoolProp : Property<bool>
    {
        public BoolProp(IService service, string name, bool init) : base(service, name, init)
        {
        }

        public BoolProp(IService service, string name) : this(service, name, false)
        {
        }

        protected override bool Convert(object value)
        {
            if (value is int)
            {
                // An INT32 value, as MessageSerializer writes bools in CompatibleMode, counts as
                // true only when it is positive.
                return ((int)value) > 0;
            }

            return (bool)value;
        }
    }

    public class DoubleProp : Property<double>
    {
        public DoubleProp(IService service, string name) : base(service, name, 0)
        {
        }

        protected override double Convert(object value)
        {
            if (value is int)
            {
                value = (double)(int)value;
            }

            return (double)value;
        }
    }

    public class IntProp : Property<int>
    {
        public IntProp(IService service, string name) : base(service, name, 0)
        {
        }

        protected override int Convert(object value)
        {
            if (value is double)
            {
                // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
                value = (int)Math.Round((double)value);
            }

            return (int)value;
        }
    }
    
    public class LongProp : Property<long>
    {
        public LongProp(IService service, string name) : base(service, name, 0)
        {
        }
    }

    public class TextProp : Property<string>
    {
        public TextProp(IService service, string name) : base(service, name, string.Empty)
        {
        }

        public TextProp(IService service, string name, string init) : base(service, name, init)
        {
        }
    }
}
