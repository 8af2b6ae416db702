/*
 * Wraps every IntProp or BoolProp track from the DFStoreService data list in a ProbeDetector. Each
 * probe's numeric value is written to the plant_probes measurement once at Init and again on every
 * signal. Tracks of other types are skipped, and nothing happens when the store service is absent.
 */
using AdysTech.InfluxDB.Client.Net;
using SOLRENEX.Welravik.Server.Services.DFStore;
using SOLRENEX.Welravik.Server.Services.Influx;
using SOLRENEX.Welravik.Server.Services.Monitor;
using SOLRENEX.ServiceModel.MsgBus.Server;

namespace PlantScreen.Services.Influx
{
	public class InfluxMonitorProbe : IInfluxMonitor
	{
		private readonly InfluxWrapper influx;
		private string deviceName;

		public InfluxMonitorProbe(string deviceName, InfluxConfig cfg)
		{
			this.deviceName = deviceName;
			influx = InfluxWrapper.CreateInstance(cfg.Url, cfg.User, cfg.Pswd);
		}

		public void Init(IPoolService pool)
		{
			var svc = pool.TryGetService<DFStoreService>();
			if (null == svc)
				return;
			var list = svc.GetDataList();
			foreach (var track in list)
			{
                ProbeDetector probe = null;
                if (track.Var is IntProp)
                {
                    // This constructor's default thresholds cover the whole int range, so these
                    // probes only report values and never enter the error state.
                    probe = new ProbeDetector(track.Var.Name, (IntProp)track.Var,
						track.Caption, "Value Exceeded");
                }
                if (track.Var is BoolProp)
                {
                    probe = new ProbeDetector(track.Var.Name, (BoolProp)track.Var,
						track.Caption, "Value Exceeded");
                }
				if (null != probe)
				{
					probe.OnSignal += probeChanged;
					probeChanged(probe);
				}
			}
		}

		public void Done(IPoolService pool)
		{
		}

		private void probeChanged(Detector detector)
		{
			// A default Date falls back to the current UTC time. Bool probes write their value as
			// 1 or 0.
			var point = influx.CreatePoint<double>("plant_probes", 0 == detector.Date.Ticks ? System.DateTime.UtcNow : detector.Date.ToUniversalTime());
			point.Tags.Add("device", deviceName);
			point.Tags.Add("probe", detector.Name);
			point.Tags.Add("caption", detector.Caption);
			var probe = detector as ProbeDetector;
			point.Fields.Add("value", probe.Value);
			influx.WritePointSync(point);
		}
	}
}
