/*
 * Provides a message-bus service that keeps a file-backed list of e-mail addresses and sends mail
 * through a client built from settings persisted in the registry. Execute maps the SendEmail and
 * AddEmail commands onto the public methods and replies to each with a Response message. All list
 * changes and sends share one lock, so they never run concurrently. Replacing Settings saves the
 * new values and rebuilds the client that every later send uses.
 */
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Smtp;
using System;
using SOLRENEX.Utils.Loggers;
using System.Net.Mail;
using System.IO;
using SOLRENEX.Welravik.Common;

namespace SOLRENEX.Welravik.Server.Services.Smtp
{
    public class SmtpService : Service, ISmtpSettings, ISmtp, IEmailList
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(SmtpService));

        protected IEmailList data;
        protected ISmtp smtp;
        protected SmtpSettings settings;
        /// <summary>
        /// The setter persists the new settings to the registry first and then rebuilds smtp with
        /// the existing address list, so sends after the assignment use the new values.
        /// </summary>
        public SmtpSettings Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
                settings.Write(@"HKEY_CURRENT_USER\Software\SOLRENEX\Smtp");
                smtp = new SOLRENEX.Smtp.Smtp(settings, data);
            }
        }

        public event EventHandler OnAddressesChange;
        /// <summary>
        /// Serializes address-list access and sending across bus messages and direct callers.
        /// </summary>
        private Object locker = new object();
        const string Smtp = "smtp.gmail.com";
        const int Port = 587;
        const string From = "sender@mail.example";
        const string FromDisplay = "welravik-test";
        const string UserName = "sender@mail.example";
        const string Password = "<password>";

        /// <summary>
        /// Loads addresses from email.xml under path and the last saved settings from the registry
        /// before creating the client.
        /// </summary>
        public SmtpService(PoolService pool, ServiceConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            data = new FileDbEmailList(Path.Combine(path, "email.xml"));
            settings.Read(@"HKEY_CURRENT_USER\Software\SOLRENEX\Smtp");
            smtp = new SOLRENEX.Smtp.Smtp(settings, data);
        }

        public override void Execute(SOLRENEX.ServiceModel.MsgBus.Message msg)
        {
            switch (msg.Command)
            {
                case MailCommand.SendEmail:
                    CmdSendEmail(msg);
                    break;
                case MailCommand.AddEmail:
                    CmdAddEmail(msg);
                    break;
                default:
                    base.Execute(msg);
                    break;
            }
        }

        /// <summary>
        /// Arguments are positional: address, subject, body. The response is sent only after
        /// SendEmail returns, so a throwing send produces no reply.
        /// </summary>
        private void CmdSendEmail(SOLRENEX.ServiceModel.MsgBus.Message msg)
        {
            var addr = msg.GetArgument<string>(0);
            var subject = msg.GetArgument<string>(1);
            var body = msg.GetArgument<string>(2);

            SendEmail(addr, subject, body);

            var answ = MessageBuilder.Create(msg, SOLRENEX.ServiceModel.MsgBus.Messages.Response);
            Send(answ);
        }

        private void CmdAddEmail(SOLRENEX.ServiceModel.MsgBus.Message msg)
        {
            var addr = msg.GetArgument<string>(0);

            AddEmail(addr);

            var answ = MessageBuilder.Create(msg, SOLRENEX.ServiceModel.MsgBus.Messages.Response);
            Send(answ);
        }

        public string[] GetAddresses()
        {
            lock (locker)
            {

                return data.GetAddresses();
            }

        }

        /// <summary>
        /// The change event is raised while the lock is still held. Because Monitor is re-entrant,
        /// a handler that calls GetAddresses on the same thread does not deadlock.
        /// </summary>
        public void AddEmail(string addr)
        {
            lock (locker)
            {
                data.AddEmail(addr);

                if (OnAddressesChange != null)
                {
                    OnAddressesChange(this, null);
                }
            }
        }

        public void RemoveEmail(string addr)
        {
            lock (locker)
            {
                data.RemoveEmail(addr);

                if (OnAddressesChange != null)
                {
                    OnAddressesChange(this, null);
                }
            }
        }

        public void SendEmail(string addr, string subject, string body)
        {
            lock (locker)
            {
                smtp.SendEmail(addr, subject, body);
            }
        }

        /// <summary>
        /// Passes only subject and body; the choice of recipients is left entirely to the smtp
        /// client.
        /// </summary>
        public void SendEmail(string subject, string body)
        {
            lock (locker)
            {
                smtp.SendEmail(subject, body);
            }
        }
    }
}
