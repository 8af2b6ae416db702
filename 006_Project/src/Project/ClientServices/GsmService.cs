using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Hardware.Gsm;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel;
using System.Collections.Generic;
using SOLRENEX.Welravik.Common;
using System;

namespace SOLRENEX.Welravik.ClientServices
{
    public class GsmService : Service, IGsm, IModule, IPhoneList
    {
		public BoolProp Ready;

        public GsmService(IChannel<Message> channel)
            : base(channel, "gsm", "gsm")
        {
			Ready = new BoolProp(this, "ready", false); 
        }

        public void AddPhone(string phone, string description)
        {
            var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, MessageTypes.SMS_ADD, phone, description);
			var rsp = Query(req);
            if (rsp.Error != ErrorCodes.NOERROR)
            {
                throw new Exception(string.Format("Add phone failed: {0}", rsp.Payload[0]));
            }
        }

        public string[] GetNumbers()
        {
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, MessageTypes.SMS_ADD);
			var rsp = Query(req);
			if (rsp.Error != ErrorCodes.NOERROR)
			{
				throw new Exception(string.Format("Get Numbers failed: {0}", rsp.Payload[0]));
			}
			return ReadNumbers(rsp);
        }

        public void RemovePhone(string phone)
        {
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, MessageTypes.SMS_REMOVE, phone);
			var rsp = Query(req);
			if (rsp.Error != ErrorCodes.NOERROR)
			{
				throw new Exception(string.Format("Remove phone failed: {0}", rsp.Payload[0]));
			}
        }

        public void SendSMS(string subject, string body)
        {
            var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, MessageTypes.SMS_MULTI, subject, body);
			var rsp = Query(req);
			if (rsp.Error != ErrorCodes.NOERROR)
			{
				throw new Exception(string.Format("Send Multi SMS failed: {0}", rsp.Payload[0]));
			}
        }

        private string[] ReadNumbers(Message message)
        {
            var list = new List<string>();
            foreach (var item in (object[])message.Payload)
            {
                if (item.GetType() != typeof(string)) throw new Exception("Invalid param type");
                list.Add((string)item);
            }
            return list.ToArray();
        }

		public void SendSMS(string phone, string subject, string body)
		{
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, MessageTypes.SMS_ADDRESS, phone, subject, body);
			var rsp = Query(req);
			if (rsp.Error != ErrorCodes.NOERROR)
			{
				throw new Exception(string.Format("Send Multi SMS failed: {0}", rsp.Payload[0]));
			}
		}

		public bool TestPresent()
		{
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, MessageTypes.PRESENT);
			var rsp = Query(req); 
			if (rsp.Error == ErrorCodes.NOERROR) return true;
			if (rsp.Error == MessageBusError.NOSERVICE) return false;
			throw new Exception(string.Format("Test Present failed: {0}", rsp.Payload[0]));
		}
    }
}
