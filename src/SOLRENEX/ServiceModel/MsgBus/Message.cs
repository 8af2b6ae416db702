/*
 * Message with read-only fields for routing, a command, an error code and an object payload. A
 * message can be created directly, or as a reply that copies the routing of another message.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
	public class Message
	{
		public IDispatcher<Message> Sender{get; private set;}
		public int SeqID { get; private set; }
		public int ServiceID { get; private set; }
		public int ChannelID { get; private set; }
		public int Command { get; private set; }
		public int Error { get; private set; }
		public object[] Payload { get; private set; }

		public Message(IDispatcher<Message> sender, int seqID, int serviceID, int channelID, int command, int error, object[] payload)
		{
			Sender = sender;
			SeqID = seqID;
			ServiceID = serviceID;
			ChannelID = channelID;
			Command = command;
			Error = error;
			Payload = payload;
		}
		/// <summary>
		/// Copies sender, SeqID, service, channel and command from the source, so a processor's
		/// IsAnswer can pair the reply with its query.
		/// </summary>
		public Message(Message source, int error, params object[] payload)
		{
			Sender = source.Sender;
			SeqID = source.SeqID;
			ServiceID = source.ServiceID;
			ChannelID = source.ChannelID;
			Command = source.Command;
			Error = error;
			Payload = payload;
		}

		/// <summary>
		/// Error and Payload are left out of the text.
		/// </summary>
		public override string ToString()
		{
			return string.Format("SeqID: {0} - ServiceID: {1} - ChannelID: {2} - Command: {3}", 
				SeqID, ServiceID, ChannelID, Command);
		}
	}
}
