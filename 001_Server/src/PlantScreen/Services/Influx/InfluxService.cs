using SOLRENEX.Welravik.Server.Services.Influx;
using SOLRENEX.ServiceModel.MsgBus.Server;
using System;
using System.Collections.Generic;

namespace PlantScreen.Services.Influx
{
	[SOLRENEX.Utils.XConfig(typeof(InfluxConfig))]
	public class InfluxService : Service
	{
		public const String NAME = "influxdb";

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
			monitors.ForEach(m => m.Init(pool));
			base.Start();
		}

		public override void Stop()
		{
			monitors.ForEach(m => m.Done(pool));
			base.Stop();
		}
	}
}
