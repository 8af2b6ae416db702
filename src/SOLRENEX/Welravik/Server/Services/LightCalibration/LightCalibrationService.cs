/*
 * Builds, once in the constructor, the list of distinct calibrated lights exposed by the
 * FytoService instances in the pool, and publishes a "ready" flag. SelectMany walks each service
 * as a sequence of variables and keeps those implementing ICalibratedLight. Distinct then drops a
 * light reached through more than one service. Lights hands out that list itself, so callers share
 * it.
 */
using SOLRENEX.Welravik.Server.Services.Fyto;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.Welravik.Server.Services.LightCalibration
{
    public class LightCalibrationService : SOLRENEX.ServiceModel.MsgBus.Server.Service
    {
        private static readonly ILogger logger = Logger.GetLogger(typeof(LightCalibrationService));
        public List<ICalibratedLight> Lights
        {
            get
            {
                return lights;
            }
        }
        private object locker = new object();

        private List<ICalibratedLight> lights = new List<ICalibratedLight>();

        public BoolProp Ready = new BoolProp("ready", false);

        public LightCalibrationService(PoolService pool, ServiceConfig scfg, string path)
            :base(pool, scfg.Name)
        {
            // Ready is registered as false and set true only after the lights list has been
            // assigned.
            Insert(Ready, false);

            FytoService[] services = pool.TryGetServices<FytoService>();

            lights = services.SelectMany(s => s,
                (ser, variable) => new { ser, variable })
                .Where(e => e.variable is ICalibratedLight)
                .Select(e => e.variable as ICalibratedLight)
                .Distinct()
                .ToList();

            Ready.SetModel(true);
        }
    }
}
