/*
 * Lets several services share one channel. Each instance gets its own ChannelID, learns its
 * ServiceID from the answer to OPEN, and keeps only the channel messages that carry those IDs.
 * Whenever the channel becomes READY, including at construction, Open runs on the thread pool: it
 * sends OPEN addressed to service 0, stores the returned ID, sets Openned and asks for
 * REFRESH_ALL. Any state change clears Openned first. Start, Stop, Send and Query pass straight
 * through to the shared channel.
 */
using System;
using System.Threading.Tasks;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel.MsgBus.Client
{
    /// <summary>
    /// Client side of a bus service: opens the named service on the channel (again after each reconnect)
    /// and passes the messages of that service to its properties and to the caller
    /// </summary>
    public class Service : IService
    {
        private static readonly ILogger logger = Logger.GetLogger<Service>();

        protected IChannel<Message> channel;
        private readonly string type;

        public string Name { get; private set; }
        public int ServiceID { get; private set; }
        public int ChannelID { get; private set; }
        public bool Openned { get; private set; }
        public bool Connected { get { return channel.State == ModuleState.READY; } }
        public ModuleState State { get { return channel.State; } }
        public ITransport Transport { get { return channel.Transport; } }

        public event ModuleStatehandler OnState;
        public event MessageHandler<Message> OnMessage;

        public Service(IChannel<Message> channel, string name, string type)
        {
            this.channel = channel;
            this.type = type;
            Name = name;
            ChannelID = UniqID.Generate();
            channel.OnMessage += Channel_OnMessage;
            channel.OnState += Channel_OnState;
            // A channel that is already READY will raise no state event for this service, so Open
            // is started here.
            if (channel.State == ModuleState.READY) Task.Run(() => Open());
        }

        public void Start()
        {
            channel.Start();
        }

        public void Stop()
        {
            channel.Stop();
        }

        public void Send(Message message)
        {
            channel.Send(message);
        }

        public Message Query(Message message)
        {
            return channel.Query(message);
        }

        public Message Query(Message message, TimeSpan timeout)
        {
            return channel.Query(message, timeout);
        }

        private void Open()
        {
            try
            {
                // OPEN is addressed to service 0 and carries the service's name and type.
                var answer = channel.Query(MessageBuilder.CreateQuery(0, ChannelID, ServiceCommand.OPEN, Name, type));
                if (answer.Error != ErrorCode.OK)
                {
                    // The log shows the first payload item when there is one, and the error code
                    // otherwise.
                    logger.Error("Open {0}: {1}", Name, answer.Payload.Length > 0 ? answer.Payload[0] : answer.Error);
                    return;
                }
                ServiceID = (int)answer.Payload[0];
                Openned = true;
                // The answer to REFRESH_ALL is not checked.
                channel.Query(MessageBuilder.CreateQuery(ServiceID, ChannelID, ServiceCommand.REFRESH_ALL));
            }
            catch (Exception e)
            {
                // A failed Open is not retried until the channel next becomes READY.
                logger.Error("Open {0}: {1}", Name, e.Message);
            }
        }

        private void Channel_OnState(IModule module, ModuleState state)
        {
            // Openned is cleared on every state change, before any reopen starts.
            Openned = false;
            if (state == ModuleState.READY) Task.Run(() => Open());
            if (OnState != null) OnState(this, state);
        }

        private void Channel_OnMessage(Message message)
        {
            // With ServiceID 7 and ChannelID 42, messages (7, 42) and (7, 0) pass, while (7, 41)
            // and (3, 42) are dropped; until Open succeeds, ServiceID is 0, so only service 0
            // messages pass.
            if (message.ServiceID != ServiceID || (message.ChannelID != ChannelID && message.ChannelID != 0)) return;
            if (OnMessage != null) OnMessage(message);
        }
    }
}
