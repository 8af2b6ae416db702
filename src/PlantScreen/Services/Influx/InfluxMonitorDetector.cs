/*
 * Mirrors MonitorService detectors into InfluxDB. Every signal writes the detector's state and a
 * running count of its non-ok signals to plant_services. It then writes a plant_services_sum point
 * holding how many detectors are in error and the sum of their counts, but only when either number
 * has changed. The counts live only in memory and restart at zero on each Init.
 */
using AdysTech.InfluxDB.Client.Net;
using SOLRENEX.Welravik.Server.Services.Influx;
using SOLRENEX.Welravik.Server.Services.Monitor;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System;
using System.Collections.Generic;

namespace PlantScreen.Services.Influx
{
	public class InfluxMonitorDetector : IInfluxMonitor
	{
		private readonly InfluxWrapper influx;
		private List<Detector> detectors = null; // filled if it exists
		private Dictionary<string, int> totalFails;
		private string deviceName;
		/// <summary>
		/// Starting at -1 forces the first summary to be written, even when no detector is failing.
		/// </summary>
		private int lastCount = -1;
		private int lastTotalCount = -1;

		public InfluxMonitorDetector(string deviceName, InfluxConfig cfg)
		{
			this.deviceName = deviceName;
			influx = InfluxWrapper.CreateInstance(cfg.Url, cfg.User, cfg.Pswd);
		}

		public void Init(IPoolService pool)
		{
			totalFails = new Dictionary<string, int>();
			var mon = pool.TryGetService<MonitorService>();
			if (null != mon)
			{
				foreach (var det in mon.detectors)
				{
					det.OnSignal += stateChanged;
					// Dictionary.Add throws on a repeated detector Name, which aborts the rest of
					// Init.
					totalFails.Add(det.Name, 0);
					stateChanged(det);
				}
				// Assigned only after the loop, so the summary calls made inside the initial
				// stateChanged calls return early. A single summary is then written on the next
				// line.
				detectors = mon.detectors;
				reportFailsCount(Detector.DetectorState.ok, DateTime.UtcNow);
			}
		}

		public void Done(IPoolService pool)
		{
		}

		private void stateChanged(Detector detector)
		{
			DateTime time;
			// A default Date of 0 ticks means the detector has no timestamp yet, so the current
			// UTC time is used.
			if (0 == detector.Date.Ticks)
				time = DateTime.UtcNow;
			else
				time = detector.Date.ToUniversalTime();
			var point = influx.CreatePoint<int>("plant_services", time);
			point.Tags.Add("device", deviceName);
			point.Tags.Add("detector", detector.Name);
			point.Tags.Add("caption", detector.Caption);
			Detector.DetectorState state = detector.GetState();
			point.Fields.Add("state", (int)state);
			var curTotalFails = totalFails[detector.Name];
			// Any state other than ok counts as a failure. For example, a stored count of 2
			// followed by an error signal writes fails=3.
			if (Detector.DetectorState.ok != state)
				totalFails[detector.Name] = ++curTotalFails;
			point.Fields.Add("fails", curTotalFails);
			influx.WritePointSync(point);
			reportFailsCount(state, time);
		}

		private void reportFailsCount(Detector.DetectorState state, DateTime nowTime)
		{
			if (null == detectors)
				return;
			var failCount = 0;
			var failTotalCount = 0;
			foreach (var det in detectors)
				if (Detector.DetectorState.error == det.GetState())
				{
					failCount++;
                    failTotalCount += totalFails[det.Name];
				}
			if (lastCount != failCount || lastTotalCount != failTotalCount)
			{
				lastCount = failCount;
                lastTotalCount = failTotalCount;
				var point = influx.CreatePoint<int>("plant_services_sum", nowTime);
				point.Tags.Add("device", deviceName);
				point.Tags.Add("severity", Detector.DetectorState.error.ToString());
				point.Fields.Add("count", failCount);
                point.Fields.Add("total_count", failTotalCount);
				influx.WritePointSync(point);
			}
		}
	}
}
