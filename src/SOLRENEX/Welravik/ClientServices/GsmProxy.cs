/*
 * Exposes a GSM service, reached over its own message channel, through the IGsm and IModule
 * interfaces. The constructor builds the channel from address and port and wraps it in a
 * GsmService. Name, state and state events are forwarded to that service, while Start and Stop act
 * on the channel.
 */
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.Hardware.Gsm;
using SOLRENEX.ServiceModel;

namespace SOLRENEX.Welravik.ClientServices
{
    public class GsmProxy : IGsm, IModule
    {
        private string address;
        private int port;

        public IChannel<Message> Channel { get; private set; }
        public GsmService Proxy { get; private set; }

		#region IModule Members

		public string Name
		{
			get { return Proxy.Name; }
		}

		public ModuleState State
		{
			get { return Proxy.State; }
		}

		public event ModuleStatehandler OnState
		{
			add { Proxy.OnState += value; }
			remove { Proxy.OnState -= value; }
		}

		#endregion

		public GsmProxy(string address, int port)
        {
            this.address = address;
            this.port = port;
            // The channel is created here but carries no traffic until Start is called.
            Channel = new MessageChannel(address, port, 1, 4096);
            Proxy = new GsmService(Channel);
        }

        #region IGsm Members

        public void SendSMS(string phone, string subject, string body)
        {
            Proxy.SendSMS(phone, subject, body);
        }

		/// <summary>
		/// Reads the service's Openned flag instead of querying the device the way
		/// GsmService.TestPresent does.
		/// </summary>
		public bool TestPresent()
		{
			return Proxy.Openned;
		}

		#endregion

		#region IModule Members

		public void Start()
		{
			Channel.Start();
		}

		public void Stop()
		{
			Channel.Stop();
		}

		#endregion

    }
}
