/*
 * Client for the "gsm" service. Each public method builds one query from a GsmCommand and its
 * arguments, sends it with Query and checks the reply's error code. Failing replies become
 * exceptions that quote the first payload item, so error replies are expected to carry a message
 * there. Number lists come back as payload items and are turned into a string array by
 * ReadNumbers.
 */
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
		/// <summary>
		/// Public field, created with a default of false.
		/// </summary>
		public BoolProp Ready;

        public GsmService(IChannel<Message> channel)
            : base(channel, "gsm", "gsm")
        {
			Ready = new BoolProp(this, "ready", false); 
        }

        public void AddPhone(string phone, string description)
        {
            var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, GsmCommand.AddPhone, phone, description);
			var rsp = Query(req);
            if (rsp.Error != ErrorCode.OK)
            {
                throw new Exception(string.Format("Add phone failed: {0}", rsp.Payload[0]));
            }
        }

        public string[] GetNumbers()
        {
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, GsmCommand.GetNumbers);
			var rsp = Query(req);
			if (rsp.Error != ErrorCode.OK)
			{
				throw new Exception(string.Format("Get Numbers failed: {0}", rsp.Payload[0]));
			}
			return ReadNumbers(rsp);
        }

        public void RemovePhone(string phone)
        {
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, GsmCommand.RemovePhone, phone);
			var rsp = Query(req);
			if (rsp.Error != ErrorCode.OK)
			{
				throw new Exception(string.Format("Remove phone failed: {0}", rsp.Payload[0]));
			}
        }

        /// <summary>
        /// Sends only subject and body with the SendMultiSMS command and no phone number. The
        /// overload with a phone number uses SendSMS instead.
        /// </summary>
        public void SendSMS(string subject, string body)
        {
            var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, GsmCommand.SendMultiSMS, subject, body);
			var rsp = Query(req);
			if (rsp.Error != ErrorCode.OK)
			{
				throw new Exception(string.Format("Send Multi SMS failed: {0}", rsp.Payload[0]));
			}
        }

        /// <summary>
        /// Copies each payload item in order, so an empty payload gives an empty array. Any item
        /// that is not a string throws, and a null item throws NullReferenceException from GetType.
        /// </summary>
        private string[] ReadNumbers(Message message)
        {
            var list = new List<string>();
            foreach (var item in message.Payload)
            {
                if (item.GetType() != typeof(string)) throw new Exception("Invalid param type");
                list.Add((string)item);
            }
            return list.ToArray();
        }

		public void SendSMS(string phone, string subject, string body)
		{
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, GsmCommand.SendSMS, phone, subject, body);
			var rsp = Query(req);
			if (rsp.Error != ErrorCode.OK)
			{
				throw new Exception(string.Format("Send Multi SMS failed: {0}", rsp.Payload[0]));
			}
		}

		/// <summary>
		/// Has three outcomes: OK returns true, HARDWARE_FAIL returns false, and any other error
		/// code throws.
		/// </summary>
		public bool TestPresent()
		{
			var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, GsmCommand.TestPresent);
			var rsp = Query(req); 
			if (rsp.Error == ErrorCode.OK) return true;
			if (rsp.Error == ErrorCode.HARDWARE_FAIL) return false;
			throw new Exception(string.Format("Test Present failed: {0}", rsp.Payload[0]));
		}
    }
}
