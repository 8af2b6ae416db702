// Stand-in for the AdysTech InfluxDB client (AdysTech.InfluxDB.Client.Net), written from its callers in src/PlantScreen/Services/Influx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AdysTech.InfluxDB.Client.Net
{
	/// <summary>One point: measurement, tags, fields of type T and a timestamp, written as one line of line protocol</summary>
	public class InfluxDatapoint<T> where T : IComparable, IComparable<T>
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public string MeasurementName { get; set; }

		public DateTime UtcTimestamp { get; set; }

		public TimePrecision Precision { get; set; }

		public InfluxRetentionPolicy Retention { get; set; }

		public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

		public Dictionary<string, T> Fields { get; } = new Dictionary<string, T>();

		public InfluxDatapoint()
		{
			Precision = TimePrecision.NanoSeconds;
		}

		internal string ConvertToInfluxLineProtocol()
		{
			var line = Escape(MeasurementName, ", ");
			// a tag with no value is the same as no tag to InfluxDB, and the parser refuses "key="
			foreach (var tag in Tags.Where(t => !string.IsNullOrEmpty(t.Value)).OrderBy(t => t.Key, StringComparer.Ordinal))
				line += "," + Escape(tag.Key, ",= ") + "=" + Escape(tag.Value, ",= ");
			line += " " + string.Join(",", Fields.Select(f => Escape(f.Key, ",= ") + "=" + FormatValue(f.Value)));
			var ticks = (UtcTimestamp - Epoch).Ticks;
			var time = Precision == TimePrecision.NanoSeconds ? ticks * 100 : ticks / TicksPer(Precision);
			return line + " " + time.ToString(CultureInfo.InvariantCulture);
		}

		internal static string PrecisionParam(TimePrecision precision)
		{
			switch (precision)
			{
				case TimePrecision.Hours: return "h";
				case TimePrecision.Minutes: return "m";
				case TimePrecision.Seconds: return "s";
				case TimePrecision.MilliSeconds: return "ms";
				case TimePrecision.MicroSeconds: return "u";
				default: return "n";
			}
		}

		private static long TicksPer(TimePrecision precision)
		{
			switch (precision)
			{
				case TimePrecision.Hours: return TimeSpan.TicksPerHour;
				case TimePrecision.Minutes: return TimeSpan.TicksPerMinute;
				case TimePrecision.Seconds: return TimeSpan.TicksPerSecond;
				case TimePrecision.MilliSeconds: return TimeSpan.TicksPerMillisecond;
				default: return 10; // microseconds
			}
		}

		private static string FormatValue(object value)
		{
			if (value is InfluxValueField)
				value = ((InfluxValueField)value).Value;
			if (value is string)
				return "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			if (value is bool)
				return (bool)value ? "true" : "false";
			if (value is int || value is long || value is short || value is byte || value is sbyte || value is ushort || value is uint)
				return System.Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture) + "i";
			if (value is double)
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is float)
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			if (value is decimal)
				return ((decimal)value).ToString(CultureInfo.InvariantCulture);
			return "\"" + value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		private static string Escape(string text, string chars)
		{
			foreach (var c in chars)
				text = text.Replace(c.ToString(), "\\" + c);
			return text;
		}
	}
}
