/*
 * Factory for messages: queries that take a new sequence number, replies built from a source
 * message, and messages sent from a dispatcher.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
	public class MessageBuilder
	{
		public static Message CreateQuery(int serviceID, int channelID, int command, params object[] args)
		{
			return new Message(null, SeqID.Generate(), serviceID, channelID, command, ErrorCode.OK, args);
		}

		public static Message Create(Message src, int error, params object[] args)
		{
			return new Message(src, error, args);
		}

		/// <summary>
		/// Builds a message with sequence number 0 and the given sender.
		/// </summary>
		public static Message Create(IDispatcher<Message> sender, int serviceID, int channelID, int command, int error, params object[] args)
		{
			SeqID.Generate();
			return new Message(sender, 0, serviceID, channelID, command, error, args);
		}
	}
}
