/*
 * Message source contract: subscribers to OnMessage get messages of type T through MessageHandler.
 */
namespace SOLRENEX.ServiceModel
{
	public interface ISource<T>
	{
		event MessageHandler<T> OnMessage;
	}

	public delegate void MessageHandler<T>(T message);
}
