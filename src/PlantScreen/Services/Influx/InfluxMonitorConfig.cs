/*
 * Writes software bookkeeping points to InfluxDB: the server's file version at Init, a sw_exit
 * marker at Done, and the current SMTP address list and GSM number list as sw_notification points.
 * Both lists are written once at Init and again whenever the matching service raises its change
 * event. A missing service is recorded as an empty list with state 0.
 */
using AdysTech.InfluxDB.Client.Net;
using SOLRENEX.Welravik.Server.Services.Gsm;
using SOLRENEX.Welravik.Server.Services.Influx;
using SOLRENEX.Welravik.Server.Services.Smtp;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace PlantScreen.Services.Influx
{
	public class InfluxMonitorConfig : IInfluxMonitor
	{
		private readonly InfluxWrapper influx;

		public InfluxMonitorConfig(InfluxConfig cfg)
		{
			influx = InfluxWrapper.CreateInstance(cfg.Url, cfg.User, cfg.Pswd);
		}

		public void Init(IPoolService pool)
		{
			var time = DateTime.Now.ToUniversalTime();
			// GetEntryAssembly can return null, for example when hosted from unmanaged code, so
			// the executing assembly is used in that case.
			var assy = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			var ver = FileVersionInfo.GetVersionInfo(assy.Location);
			var version = ver.FileVersion;
			recordVersion(time, "server", version);
			var codeBase = assy.CodeBase;
			var uri = new UriBuilder(codeBase);
			var assyPath = System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

			// The handler is attached before the first record, so any later change to the
			// addresses produces a fresh point.
			var smtp = pool.TryGetService<SmtpService>();
            if (smtp != null)
                smtp.OnAddressesChange += mailsChanged;
            recordEmails(smtp, time);

            var gsm = pool.TryGetService<GsmService>();
            if (gsm != null)
                gsm.OnPhonesChange += phonesChanged;
			recordPhones(gsm, time);
		}

		public void Done(IPoolService pool)
		{
			// Uses the same host and sw tags as sw_version, so exit and version points can be
			// matched per host. The mode field is always written as 0.
			recordExit(DateTime.UtcNow, "server");
		}

		private void recordExit(DateTime time, String sw)
		{
			var line = new InfluxDatapoint<int>
			{
				UtcTimestamp = time,
				MeasurementName = "sw_exit",
				Precision = TimePrecision.Seconds
			};
			line.Tags.Add("host", Environment.MachineName);
			line.Tags.Add("sw", sw);
			line.Fields.Add("mode", 0);
			influx.WritePointSync(line);
		}

		private void recordVersion(DateTime time, String sw, String version)
		{
			var line = new InfluxDatapoint<String>
			{
				UtcTimestamp = time,
				MeasurementName = "sw_version",
				Precision = TimePrecision.Seconds
			};
			line.Tags.Add("host", Environment.MachineName);
			line.Tags.Add("sw", sw);
			line.Fields.Add("version", version);
			influx.WritePointSync(line);
		}

		private void mailsChanged(object sender, EventArgs args)
		{
			// A sender of another type gives null here, and recordEmails then writes an empty list
			// with state 0.
			var smtp = sender as SmtpService;
			recordEmails(smtp, DateTime.UtcNow);
		}

		private void recordEmails(SmtpService smtp, DateTime time)
		{
			var addrList = new System.Collections.Generic.List<string>();
			if (smtp != null)
			{
				addrList.AddRange(smtp.GetAddresses());
			}
			var line = influx.CreatePoint<InfluxValueField>("sw_notification", time);
			line.Tags.Add("sw", "server");
			line.Tags.Add("component", "smtp");
			string addrStr = string.Join(", ", addrList);
			line.Fields.Add("value", new InfluxValueField(addrStr));
			// state is 1 when at least one address exists and 0 otherwise. For example, ["a","b"]
			// writes the value "a, b" with state 1.
			line.Fields.Add("state", new InfluxValueField(addrList.Any() ? 1 : 0));
			influx.WritePointSync(line);
		}

		private void phonesChanged(object sender, EventArgs args)
		{
			var gsm = sender as GsmService;
			recordPhones(gsm, DateTime.UtcNow);
		}

		private void recordPhones(GsmService gsm, DateTime time)
		{
			string[] list;
			if (null != gsm)
				list = gsm.GetNumbers();
			else
				list = new string[0];
			// Shares the sw_notification measurement with the email record; the component tag, gsm
			// or smtp, tells the two apart.
			var line = influx.CreatePoint<InfluxValueField>("sw_notification", time);
			line.Tags.Add("sw", "server");
			line.Tags.Add("component", "gsm");
			string listStr = string.Join(", ", list);
			line.Fields.Add("value", new InfluxValueField(listStr));
			line.Fields.Add("state", new InfluxValueField(list.Any() ? 1 : 0));
			influx.WritePointSync(line);
		}
	}
}
