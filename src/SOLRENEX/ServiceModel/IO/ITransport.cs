/*
 * A module that sends raw bytes with Send and delivers incoming data as a ByteBuffer through
 * OnReceive.
 */
namespace SOLRENEX.ServiceModel.IO
{
  public delegate void TransportReceiveHandler(ITransport transport, ByteBuffer buffer);

  public interface ITransport : IModule
  {
      event TransportReceiveHandler OnReceive;

      void Send(byte[] data);
  }
}
