/*
 * A module that reports new connections by raising OnConnect with that connection's transport.
 */
namespace SOLRENEX.ServiceModel.IO
{
	public delegate void TransportConnectHandler(ITransport transport);

	public interface ITransportServer : IModule
	{
		event TransportConnectHandler OnConnect;
	}
}
