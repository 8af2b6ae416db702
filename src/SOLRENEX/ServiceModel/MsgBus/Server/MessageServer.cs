/*
 * Sends messages from the server side. A message with a Sender goes only to that sender; one
 * without is broadcast to every connected channel.
 */
using System.Linq;

using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel.MsgBus.Server
{
    //------------------------------------------------------
    //------------------------------------------------------
    public class MessageServer : ChannelServer<Message, MessageProcessor>
    {
        public MessageServer(ITransportServer server) : base(server)
        {
        }

        public override void Send(Message message)
        {
            if (message.Sender != null)
            {
                message.Sender.Send(message);
            }
            else
            {
                IChannel<Message>[] channelArray = null;
                lock (channels)
                {
                    // The channel list is copied under the lock and sent to outside it, so slow
                    // sends do not hold up changes to the list.
                    channelArray = channels.ToArray();
                }

                foreach (var item in channelArray)
                {
                    // A failing channel is ignored so that the broadcast still reaches the others.
                    try
                    {
                        item.Send(message);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
