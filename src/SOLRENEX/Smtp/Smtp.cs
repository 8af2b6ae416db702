/*
 * Builds a MailMessage from the stored settings and sends it with SmtpClient, either to one
 * address or to every address in the IEmailList. The settings are fixed at construction, while the
 * recipient list is read again on each broadcast.
 */
using System;
using Microsoft.Win32;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System.Linq.Expressions;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security;
using System.Net.Mail;

namespace SOLRENEX.Smtp
{
    public class Smtp : ISmtp
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(Smtp));

        protected IEmailList data;
        /// <summary>
        /// SmtpSettings is a struct, so this field is a copy: values stored later through
        /// ISmtpSettings do not reach an existing instance.
        /// </summary>
        private SmtpSettings settings;

        public Smtp(SmtpSettings settings, IEmailList data)
        {
            this.settings = settings;
            this.data = data;
        }

        /// <summary>
        /// Used by the control's Test button. Failures are logged and rethrown so the caller sees
        /// them.
        /// </summary>
        public void SendEmail(string addr, string subject, string body)
        {
            // Saved so the finally block can restore the process-wide callback whatever happens in
            // between.
            var previousCallback = ServicePointManager.ServerCertificateValidationCallback;
            try
            {
                logger.Debug("!!! SEND EMAIL");
                logger.Debug(addr);
                logger.Debug(subject);
                logger.Debug(body);

                if (settings.ValidCertificate)
                {
                    ServicePointManager.ServerCertificateValidationCallback = AcceptAnyCertificate;
                }

                // A malformed From or recipient makes MailAddress throw before anything is sent.
                MailMessage message = new MailMessage();
                message.From = new MailAddress(settings.From);
                message.Subject = subject;
                message.Body = body;

                    message.To.Add(new MailAddress(addr));
                    SmtpClient smtpClient = new SmtpClient(settings.Server, settings.Port);
                    smtpClient.EnableSsl = settings.EnableSsl;
                    smtpClient.UseDefaultCredentials = false;
                    // Credentials are attached only when both user and password are non-empty.
                    // Otherwise the client sends without authentication, because default
                    // credentials are switched off.
                    if (settings.User != string.Empty && settings.Password != string.Empty)
                    {
                        smtpClient.Credentials = new NetworkCredential(settings.User, settings.Password);
                    }
                    smtpClient.Send(message);
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                throw e;
            }
            finally
            {
                // the server's certificate is taken for this mail only, not for the whole process
                ServicePointManager.ServerCertificateValidationCallback = previousCallback;
            }
        }

        /// <summary>
        /// Puts all listed addresses on the To line of one message, so each recipient sees the
        /// others. Unlike the single-address overload, it neither catches nor logs errors and does
        /// not touch the certificate callback.
        /// </summary>
        public void SendEmail(string subject, string body)
        {
            MailMessage message = new MailMessage();
            message.From = new MailAddress(settings.From);
            message.Subject = subject;
            message.Body = body;

            foreach (var x in data.GetAddresses())
            {
                message.To.Add(new MailAddress(x));
            }

            logger.Debug("!!! SEND EMAIL");
            logger.Debug(message.To.ToString());
            logger.Debug(subject);
            logger.Debug(body);

            SmtpClient smtpClient = new SmtpClient(settings.Server, settings.Port);
            smtpClient.EnableSsl = settings.EnableSsl;
            smtpClient.UseDefaultCredentials = false;
            if (settings.User != string.Empty && settings.Password != string.Empty)
            {
                smtpClient.Credentials = new NetworkCredential(settings.User, settings.Password);
            }
            smtpClient.Send(message);
        }

        private bool AcceptAnyCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }
    }
}
