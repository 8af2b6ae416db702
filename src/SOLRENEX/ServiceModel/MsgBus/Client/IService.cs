using SOLRENEX.ServiceModel.MsgBus;

namespace SOLRENEX.ServiceModel.MsgBus.Client
{
    /// <summary>
    /// Интерфейс позоляющий принимать и передавать сообщения 
    /// </summary>
    public interface IService : IChannel<Message>
    {
        /// <summary>
        /// Read-only here; nothing in this interface sets the IDs or the flags.
        /// </summary>
        int ServiceID { get; }
        int ChannelID { get; }
        bool Openned { get; }
        bool Connected { get; }
    }
}
