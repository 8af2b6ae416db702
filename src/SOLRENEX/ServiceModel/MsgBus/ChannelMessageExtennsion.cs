/*
 * Gives a message channel a typed client: the returned object implements T, and each call on it
 * goes to MessageProxy.Invoke for the given service and channel IDs.
 */
using System.Runtime.Remoting.Messaging;
using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.ServiceModel.MsgBus
{
	public static class ChannelMessageExtennsion
	{
		public static T GetProxy<T>(this IChannel<Message> channel, int serviceID, int channelID)
		{
			return (T)new MessageProxy<T>(channel, serviceID, channelID).GetTransparentProxy();
		}
	}
}
