/*
 * Client for the "mail" service that also implements ISmtpSettings. AddEmail and the
 * three-argument SendEmail each send one MailCommand query. When the reply is not OK, they throw
 * an exception quoting the first payload item.
 */
using System;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Smtp;

namespace SOLRENEX.Welravik.ClientServices
{
    public class MailService : Service, ISmtpSettings
    {
        public MailService(IChannel<Message> channel) : base(channel, "mail", "mail")
        {
        }

        public string[] GetAddresses()
        {
            return null;
        }

        public void AddEmail(string addr)
	    {
            var rsp = Query(MessageBuilder.CreateQuery(ServiceID, ChannelID, MailCommand.AddEmail, addr));
            if (rsp.Error != ErrorCode.OK)
            {
                throw new Exception(string.Format("Add Email failed: {0}", rsp.Payload[0]));
            }
	    }

        public void RemoveEmail(string addr)
	    {
	    }

        public void SendEmail(string subject, string body)
	    {
	    }

        /// <summary>
        /// Stored on this object only; nothing in this class reads it or sends it to the service.
        /// </summary>
        public SmtpSettings Settings { get; set; }

	    /// <summary>
	    /// Sends addr, subject and body in that order with the SendEmail command.
	    /// </summary>
	    public void SendEmail(string addr, string subject, string body)
	    {
            var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, MailCommand.SendEmail, addr, subject, body);
            var rsp = Query(req);
            if (rsp.Error != ErrorCode.OK)
            {
                throw new Exception(string.Format("Send Email failed: {0}", rsp.Payload[0]));
            }
	    }
    }
}
