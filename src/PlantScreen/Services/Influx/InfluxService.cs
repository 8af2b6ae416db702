/*
 * Hosts the InfluxDB monitors. The constructor builds the detector, probe and config monitors in
 * that order; Start calls Init on each of them and Stop calls Done.
 */
using SOLRENEX.Welravik.Server.Services.Influx;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;

namespace PlantScreen.Services.Influx
{
	[SOLRENEX.Utils.XConfig(typeof(InfluxConfig))]
	public class InfluxService : Service
	{
		public const String NAME = "influxdb";
		static readonly ILogger logger = Logger.GetLogger(typeof(InfluxService));

		private readonly List<IInfluxMonitor> monitors;

		public InfluxService(PoolService pool, ServiceConfig scfg, String path)
			: base(pool, scfg.Name)
		{
			var cfg = (InfluxConfig)scfg;
			this.pool = pool;
			monitors = new List<IInfluxMonitor>();
			var deviceName = cfg.DeviceName;
			monitors = new List<IInfluxMonitor>();
			monitors.Add(new InfluxMonitorDetector(deviceName, cfg));
			monitors.Add(new InfluxMonitorProbe(deviceName, cfg));
			monitors.Add(new InfluxMonitorConfig(cfg));
		}

		public override void Start()
		{
			try
			{
				// An exception from one monitor skips the monitors after it. Only the exception's
				// message is logged, and base.Start runs regardless.
				monitors.ForEach(m => m.Init(pool));
			}
			catch (Exception e)
			{
				logger.Error("InfluxDB init error " + e.Message);
			}
			base.Start();
		}

		public override void Stop()
		{
			try
			{
				// Same rule as Start: the first failing Done skips the remaining monitors, and
				// base.Stop still runs.
				monitors.ForEach(m => m.Done(pool));
			}
			catch (Exception e)
			{
				logger.Error("InfluxDB done error " + e.Message);
			}
			base.Stop();
		}
	}
}
