/*
 * Channel of messages over a TCP transport, with a MessagePinger that checks the link every sec
 * seconds; the queue holds 4096 messages by default.
 */
namespace SOLRENEX.ServiceModel.MsgBus
{
	public class MessageChannel : Channel<Message, MessageProcessor>
	{
		private MessagePinger pinger;

		public MessageChannel(string address, int port, int sec, int capacity = 4096) :
			base(new SOLRENEX.ServiceModel.IO.Tcp.TcpTransport(address, port), capacity)
		{
			pinger = new MessagePinger(this, sec);
		}
	}
}
