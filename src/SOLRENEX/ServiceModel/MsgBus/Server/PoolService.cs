/*
 * Service holds named properties and answers the standard commands (open, close, set, refresh,
 * refresh all, ping) by sending replies through its pool. PoolService is itself a Service with ID
 * 0 that owns the channel: it registers every service, starts and stops them, and routes each
 * incoming message by its ServiceID to that service's Execute. Any exception raised there is
 * turned into an error reply to the same message. Property changes on visible entries are pushed
 * to the pool as REFRESH messages with no sender. Properties can also be looked up across services
 * with names of the form "service.property".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel.MsgBus.Server
{
    //----------------------------------------------
    //----------------------------------------------
    public class Service : Module, IService, IEnumerable<Property>
    {
        private static readonly ILogger logger = Logger.GetLogger<Service>();
        
        public int ID
        {
            get;
            protected set;
        }

        //----------------------------------------------
        protected PropertyList all = new PropertyList();
        protected IPoolService pool;

        //----------------------------------------------
        public Service(IPoolService pool, string name) : base(name)
        {
            // Normal services get a generated ID; PoolService overwrites it with 0 afterwards.
            ID = UniqID.Generate();
            this.pool = pool;

            all.OnChange += PropChange;

            // PoolService passes a null pool and registers itself in its own constructor; every
            // other service registers here.
            if (pool != null)
            {
                pool.Insert(this);
            }
        }

        public virtual void Send(Message message)
        {
            pool.Send(message);
        }

        /// <summary>
        /// Registers the property under the given name and also under its own name, so it can be
        /// reached by either.
        /// </summary>
        public void Insert(Property prop, string name, bool visible)
        {
            all.Insert(prop, name, visible);

            // if prop.Name not equal name then insert to 
            if (!String.Equals(name, prop.Name, StringComparison.OrdinalIgnoreCase))
            {
                // insert to tail list as default
                all.Insert(prop, prop.Name, visible);
            }
        }

        public void Insert(Property prop, bool visible)
        {
            all.Insert(prop, prop.Name, visible);
        }

        public void Insert(Property prop)
        {
            Insert(prop, true);
        }

        public virtual Property GetProperty(string name)
        {
            return all.Get(name);
        }

        public virtual Property TryGetProperty(string name)
        {
            return all.TryGet(name);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the stored property is not a Prop&lt;T&gt;.
        /// </summary>
        public Prop<T> GetProperty<T>(string name)
        {
            return (Prop<T>)GetProperty(name);
        }

        public Prop<T> TryGetProperty<T>(string name)
        {
            return (Prop<T>)TryGetProperty(name);
        }

        /// <summary>
        /// Any command not listed raises ErrorException with INVALID_COMMAND, which
        /// PoolService.Receive sends back as an error reply.
        /// </summary>
        public virtual void Execute(Message message)
        {
            switch (message.Command)
            {
                // open service
                case ServiceCommand.OPEN:
                    OpenService(message);
                    break;
                // close service
                case ServiceCommand.CLOSE:
                    CloseService(message);
                    break;
                // set prop
                case ServiceCommand.SET_BOOL:
                // All the SET variants share one handler; the value's type comes from the payload,
                // not from the command.
                case ServiceCommand.SET_INT:
                case ServiceCommand.SET_LONG:
                case ServiceCommand.SET_TEXT:
                case ServiceCommand.SET_VAR:
                    SetProperty(message);
                    break;
                case ServiceCommand.REFRESH:
                    Refresh(message);
                    break;
                case ServiceCommand.REFRESH_ALL:
                    RefreshAll(message);
                    break;
                case ServiceCommand.PING:
                    Ping(message);
                    break;
                // error
                default:
                    var msg = string.Format("Execute -> {0}: Invalid command ID: {1}", Name, message.Command);
                    throw new ErrorException(ErrorCode.INVALID_COMMAND, msg);
            }
        }

        public virtual T GetInterface<T>()
        {
            // Only IPoolService is answered; every other type gets default(T).
            if (typeof(T) == typeof(IPoolService))
            {
                return (T)pool;
            }
            return default(T);
        }
        
        //----------------------------------------------
        //----------------------------------------------
        public virtual void OpenService(Message message)
        {
            // The reply carries this service's ID, which the client uses as the ServiceID of later
            // messages to it.
            var msg = MessageBuilder.Create(message, ErrorCode.OK, ID, "Open service successful");
            Send(msg);
        }

        public virtual void CloseService(Message message)
        {
            var msg = MessageBuilder.Create(message, ErrorCode.OK, "Close service successful");
            Send(msg);
        }

        protected virtual TimeSpan EstimateTimeout(string trayID)
        {
            return TimeSpan.FromMinutes(10);
        }

        //----------------------------------------------
        // private impl
        //----------------------------------------------
        private void RefreshAll(Message message)
        {
            // The OK reply goes out first, then one REFRESH per visible entry addressed to the
            // requester. Entries under an alias name or a sub-property name are sent too, and
            // hidden ones are skipped.
            var msg = MessageBuilder.Create(message, ErrorCode.OK, "OK");
            Send(msg);

            foreach (var item in all)
            {
                if (item.Visible)
                {
                    var name = item.Name;
                    var value = item.Prop.Get();

                    Send(MessageBuilder.Create(message.Sender, ID, message.ChannelID, ServiceCommand.REFRESH, ErrorCode.OK, name, value));
                }
            }

            // Sent after every visible entry, so its arrival marks the end of the dump.
            Send(MessageBuilder.Create(message.Sender, ID, message.ChannelID, ServiceCommand.REFRESH, ErrorCode.OK, "sync-all", true));
        }

        private void Refresh(Message message)
        {
            var name = (string)message.Payload[0];
            // An unknown name throws INVALID_PROPERTY_NAME, and Receive reports it to the client.
            // The reply's name and value match what the client's Property.Receive reads.
            var value = all.Get(name).Get();
            var msg = MessageBuilder.Create(message, ErrorCode.OK, name, value);
            Send(msg);
        }

        private void SetProperty(Message message)
        {
            var name = (string)message.Payload[0];
            var value = message.Payload[1];
            var prop = all.Get(name);
            var msg = MessageBuilder.Create(message, ErrorCode.OK, "OK");

            // The OK reply is only sent if Set returns. If the value cannot be converted, the
            // exception reaches PoolService.Receive and an error reply is sent instead.
            prop.Set(value);
            Send(msg);
        }

        private void Ping(Message message)
        {
            var msg = MessageBuilder.Create(message, ErrorCode.OK);
            Send(msg);
        }

        //----------------------------------------------
        private void PropChange(Property prop, string name, bool visible)
        {
            if (visible)
            {
                // A null sender and channel 0; MessageServer.Send treats a message without a
                // sender as a broadcast to every channel.
                var msg = MessageBuilder.Create(null, ID, 0, ServiceCommand.REFRESH, ErrorCode.OK, name, prop.Get());

                try
                {
                    pool.Send(msg);
                }
                catch (Exception ex)
                {
                    logger.Error("Property {0} change: {1}", name, ex.Message);
                }
            }
        }

        //----------------------------------------------
        public IEnumerator<Property> GetEnumerator()
        {
            // Yields the Prop of each entry, so a property registered under two names or with
            // sub-properties appears more than once.
            return all.Select(item => item.Prop).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    //------------------------------------------------------------------
    //------------------------------------------------------------------
    public class PoolService : Service, IPoolService, IEnumerable<IService>
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(PoolService));

        //----------------------------------------------
        private IChannel<Message> channel;

        /// <summary>
        /// The list keeps insertion order for Start, Stop and type lookup; the maps give lookup by
        /// ID and by name. A duplicate ID or name replaces the map entry, but both services stay in
        /// the list.
        /// </summary>
        private List<IService> serviceList = new List<IService>();
        private Dictionary<int, IService> serviceIDMap = new Dictionary<int, IService>();
        private Dictionary<string, IService> serviceNameMap = new Dictionary<string, IService>();

        //----------------------------------------------
        //----------------------------------------------
        public PoolService(IChannel<Message> channel) : this(channel, "pool")
        {
        }

        public PoolService(IChannel<Message> channel, string name) : base(null, name)
        {
            this.channel = channel;
            // The base constructor got a null pool, so the pool points to itself here; ID 0 and
            // self-registration follow, making the pool the first entry in serviceList.
            this.pool = this;

            ID = 0;
            Insert(this);
        }

        public override void Send(Message message)
        {
            channel.Send(message);
        }

        public void Insert(IService service)
        {
            serviceIDMap[service.ID] = service;
            serviceNameMap[service.Name] = service;
            serviceList.Add(service);
        }

        public override void Start()
        {
            // Subscribes before starting the services, so messages can be routed as soon as they
            // start.
            channel.OnMessage += Receive;

            foreach (var item in serviceList)
            {
                logger.Debug("Service {0} - StartService", item.Name);
                // Skips itself, since calling its own Start would recurse; base.Start covers it.
                if ((object)item != this)
                {
                    item.Start();
                }
            }

            base.Start();
        }
        
        public override void Stop()
        {
            // Stops services in reverse start order and only unsubscribes from the channel after
            // all of them have stopped.
            foreach (var item in serviceList.Reverse<IService>())
            {
                logger.Debug("Service {0}.DoneService", item.Name);
                if ((object)item != this)
                {
                    item.Stop();
                }
            }

            base.Stop();
            
            channel.OnMessage -= Receive;
        }
        
        //----------------------------------------------
        public T GetService<T>()
        {
            var s = TryGetService<T>();
            if (s == null)
            {
                throw new ErrorException(ErrorCode.INVALID_SERVICE_TYPE, "Unknown service type: {0}", typeof(T).PrettyName());
            }
            return s;
        }

        public T GetService<T>(string name)
        {
            var s = TryGetService<T>(name);
            if (s == null)
            {
                throw new ErrorException(ErrorCode.INVALID_SERVICE_NAME, "Unknown service name: {0}", name);
            }
            return s;
        }

        public T TryGetService<T>()
        {
            // Returns the first match in insertion order. Because the pool is registered first,
            // TryGetService<Service>() returns the pool itself.
            return (T)(object)serviceList.FirstOrDefault(item => item is T);
        }

        public T TryGetService<T>(string name)
        {
            // Service names are matched case-sensitively here, unlike property names.
            if (!serviceNameMap.Keys.Contains(name))
            {
                return default(T);
            }

            if (serviceNameMap[name] is T)
            {
                return (T)(object)serviceNameMap[name];
            }

            return default(T);
        }

        public T[] TryGetServices<T>()
        {
            return serviceList.Where(item => item is T)
                              .Select(item => ((T)(object)item))
                              .ToArray();
        }

        //----------------------------------------------
        public override Property GetProperty(string name)
        {
            // source.name
            var tokens = name.Split('.');
            // For example, "motor.speed" looks up "speed" in the service named "motor". With three
            // or more tokens, the tokens after the first are joined with Names.Combine. A name
            // without a dot is looked up in the pool's own properties.
            if (tokens.Length > 1)
            {
                var source = tokens[0];
                var realname = string.Empty;

                for (var i = 1; i < tokens.Length; i++)
                {
                    realname = Names.Combine(realname, tokens[i]);
                }

                return GetProperty(source, realname);
            }

            return base.GetProperty(name);
        }

        /// <summary>
        /// Same split as GetProperty, but an empty or unknown service name yields null instead of
        /// throwing.
        /// </summary>
        public override Property TryGetProperty(string name)
        {
            // source.name
            var tokens = name.Split('.');
            if (tokens.Length > 1)
            {
                var source = tokens[0];
                var realname = string.Empty;

                for (var i = 1; i < tokens.Length; i++)
                {
                    realname = Names.Combine(realname, tokens[i]);
                }

                return TryGetProperty(source, realname);
            }

            return base.TryGetProperty(name);
        }

        //----------------------------------------------
        public override void OpenService(Message message)
        {
            var name = (string)message.Payload[0];
            // The first payload item names the service to open; an unknown name gets an
            // INVALID_SERVICE_NAME error reply through Receive.
            if (!serviceNameMap.ContainsKey(name))
            {
                throw new ErrorException(ErrorCode.INVALID_SERVICE_NAME, String.Format("OpenService: Invalid service name:{0}", name));
            }

            if (name != Name)
            {
                // Forwarded to the target service, whose OpenService replies with its own ID;
                // opening the pool by its own name replies with ID 0.
                serviceNameMap[name].Execute(message);
            }
            else
            {
                base.OpenService(message);
            }
        }

        //----------------------------------------------
        public new IEnumerator<IService> GetEnumerator()
        {
            return serviceList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        //----------------------------------------------
        private Property GetProperty(string source, string name)
        {
            if (String.IsNullOrEmpty(source))
            {
                throw new ErrorException(ErrorCode.INVALID_SERVICE_NAME, "Service name is empty");
            }

            // Only services that derive from Service can be addressed with the "service.property"
            // form.
            var service = TryGetService<Service>(source);
            if (service == null)
            {
                throw new ErrorException(ErrorCode.INVALID_SERVICE_NAME, String.Format("Service: {0} not exists", source));
            }

            return service.GetProperty(name);
        }

        private Property TryGetProperty(string source, string name)
        {
            if (String.IsNullOrEmpty(source))
            {
                return null;
            }

            var service = this.TryGetService<Service>(source);
            if (service == null)
            {
                return null;
            }

            return service.TryGetProperty(name);
        }

        //----------------------------------------------
        private void Receive(Message message)
        {
            var serviceID = message.ServiceID;
            if (serviceIDMap.ContainsKey(serviceID))
            {
                try
                {
                    // ErrorException keeps its own error code in the reply; any other exception is
                    // reported as UNKNOWN. Neither propagates back to the channel.
                    serviceIDMap[serviceID].Execute(message);
                }
                catch (ErrorException ex)
                {
                    logger.Error(ex.Message);

                    var respond = MessageBuilder.Create(message, ex.Error, ex.Message);
                    Send(respond);
                }
                catch (Exception ex)
                {
                    logger.Error(ex.Message);

                    var respond = MessageBuilder.Create(message, ErrorCode.UNKNOWN, ex.Message);
                    Send(respond);
                }
            }
            else
            {
                string text = string.Format("Service.Receive -> invalid service id:{0}", serviceID);
                var respond = MessageBuilder.Create(message, ErrorCode.INVALID_SERVICE_ID, text);
                Send(respond);
            }
        }
    }
}
