/*
 * SmtpReportConfig reads a period and a flattened list of variable paths from the service XML.
 * SmtpReportService resolves each path to a pool property once, in its constructor. On every timer
 * tick it formats "name = value" lines, hands them to the pool's "mail" SmtpService and records
 * the send time in LastSent. Failures on a tick are caught and logged, while a direct call to
 * SendNow passes them to its caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Timers;
using System.Xml.Linq;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Welravik.Server.Services.Smtp;

namespace SOLRENEX.Welravik.Server.Services.SmtpReport
{
    /// <summary>
    /// &lt;period&gt; (d.hh:mm:ss) and the &lt;variables&gt; (from/group/box/section, var@name) to report
    /// </summary>
    public class SmtpReportConfig : ServiceConfig
    {
        /// <summary>
        /// Parsed again on every read of the property; "1.00:00:00" is one day, and text that
        /// doesn't parse throws FormatException.
        /// </summary>
        public TimeSpan Period { get { return TimeSpan.Parse(ReadValue<string>("period"), CultureInfo.InvariantCulture); } }

        public string[] Variables { get { return ReadVariables(); } }

        public SmtpReportConfig(XElement root) : base(root) { }

        private string[] ReadVariables()
        {
            List<string> list = new List<string>();
            EnumerateVariables(Root.Element("variables"), "", list);
            return list.ToArray();
        }

        /// <summary>
        /// Walks the elements depth-first: each non-var element adds its "source" attribute, or
        /// else its "name", to the prefix. For example, group name="a" holding var name="x" yields
        /// Names.Combine(Names.Combine("", "a"), "x").
        /// </summary>
        private void EnumerateVariables(XElement root, string prefix, List<string> list)
        {
            foreach (var element in root.Elements())
            {
                if (element.CompareName("var"))
                {
                    list.Add(Names.Combine(prefix, (string)element.Attribute("name")));
                    continue;
                }
                var name = (string)(element.Attribute("source") ?? element.Attribute("name"));
                EnumerateVariables(element, Names.Combine(prefix, name), list);
            }
        }
    }

    /// <summary>
    /// Mails the current values of its configured properties to the address list of the mail
    /// service every period (and on SendNow)
    /// </summary>
    public class SmtpReportService : Service
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(SmtpReportService));

        public TimeSpan Period { get; private set; }
        public TextProp LastSent = new TextProp("last", "");

        private SmtpService mail;
        private string device;
        private List<Property> variables = new List<Property>();
        private Timer timer;

        public SmtpReportService(PoolService pool, SmtpReportConfig cfg, string path)
            : base(pool, cfg.Name)
        {
            Period = cfg.Period;
            device = cfg.DeviceName;
            mail = pool.TryGetService<SmtpService>("mail");
            foreach (var name in cfg.Variables)
            {
                // Properties are looked up once here, so the report covers only what the pool
                // holds when this service is constructed.
                variables.Add(pool.GetProperty(name));
            }
            Insert(LastSent, true);

            // A System.Timers.Timer repeats by default and raises Elapsed on a pool thread, so the
            // first report comes one period after Start.
            timer = new Timer(Period.TotalMilliseconds);
            timer.Elapsed += Timer_Elapsed;
        }

        public override void Start()
        {
            timer.Start();
            base.Start();
        }

        public override void Stop()
        {
            timer.Stop();
            base.Stop();
        }

        public void SendNow()
        {
            StringBuilder body = new StringBuilder();
            foreach (var prop in variables)
            {
                // Values are formatted with the invariant culture, for example 1.5 and not 1,5.
                body.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1}", prop.Name, prop.Get()));
            }
            mail.SendEmail(string.Format("{0}: report", device), body.ToString());
            // Local time in the invariant format; it is set only after SendEmail returns without
            // throwing.
            LastSent.SetModel(DateTime.Now.ToString(CultureInfo.InvariantCulture));
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                SendNow();
            }
            catch (Exception ex)
            {
                logger.Error("Report: {0}", ex.Message);
            }
        }
    }
}
