/*
 * Sends each non-DEBUG log message to InfluxDB as a plant_log point with millisecond precision,
 * through the shared InfluxWrapper. Each point is tagged with this logger's creation time,
 * component, level and thread, and multi-line text is cut down to at most three HTML-encoded lines
 * joined by <br>.
 */
using AdysTech.InfluxDB.Client.Net;
using SOLRENEX.Utils.Loggers;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;

namespace PlantScreen.Services.Influx
{
	public class InfluxLogger : ILogger
	{
		private readonly InfluxWrapper influxWrap;
		/// <summary>
		/// Set once per logger instance, so every point it writes carries the same start tag.
		/// </summary>
		private readonly string startStr = DateTime.Now.ToString("u", CultureInfo.InvariantCulture);

		public InfluxLogger(XmlNode xcfg)
		{
			influxWrap = InfluxWrapper.CreateInstance(xcfg);
		}

		public InfluxLogger(string url, string user, string pwd)
		{
			influxWrap = InfluxWrapper.CreateInstance(url, user, pwd);
		}

		public string Name => "Influx";

		public void WriteLine(LogMessage msg)
		{
			if (LogLevel.DEBUG == msg.Level)
				return;
			// Messages from the wrapper's own logger are echoed to Trace and are then written like
			// any other message.
			if (InfluxWrapper.logger.Name == msg.Logger)
				Trace.WriteLine(msg.Text);
			var line = influxWrap.CreatePoint<InfluxValueField>("plant_log", msg.Time.ToUniversalTime(), TimePrecision.MilliSeconds);
			line.Tags.Add("start", startStr);
			line.Tags.Add("component", msg.Logger);
			line.Tags.Add("level", msg.Level.ToString());
			line.Tags.Add("intLevel", ((int)msg.Level).ToString());
			line.Tags.Add("thread", msg.ThreadID.ToString());
			var s = msg.Text;
			if (s.Contains(Environment.NewLine))
			{
				// Splits into at most four non-empty pieces, with the fourth holding whatever text
				// is left. The Join below drops that piece, so at most three lines survive.
				var info = s.Split(new[] { '\r', '\n' },
					4, // max 4 strings
					StringSplitOptions.RemoveEmptyEntries);
				for (var j = 0; j < info.Length; j++)
				{
					// A longer piece becomes its first 219 characters plus "...", 222 characters
					// in all. Single-line text skips this whole block, so it is neither shortened
					// nor encoded.
					if (info[j].Length > 222) // 255 is Influx's limit
						info[j] = info[j].Substring(0, 222 - "...".Length) + "...";
					info[j] = WebUtility.HtmlEncode(info[j]);
				}

				s = string.Join("<br>", info, 0, Math.Min(info.Length, 3)); // max 3 strings
			}

			line.Fields.Add("message", new InfluxValueField(s));
			line.Fields.Add("int_level", new InfluxValueField((int)msg.Level));
			influxWrap.WritePointSync(line);
		}
	}
}
