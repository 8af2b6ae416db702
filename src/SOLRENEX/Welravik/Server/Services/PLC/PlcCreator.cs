/*
 * Shares one PlcService per process through a static field. The first creator builds it, and each
 * later creator inserts that same instance into the pool it receives instead of building another.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils.Extensions;

using SOLRENEX.Utils;

namespace  SOLRENEX.Welravik.Server.Services.PLC
{
    [XConfig(typeof(PlcConfig))]
    public class PlcCreator
    {
        static PlcService plc;

        public PlcCreator(PoolService pool, ServiceConfig scfg, string path)
        {
            if (plc == null)
            {
                plc = new PlcService(pool, scfg, path); 
            }
            else
            {
                pool.Insert(plc);
            }
        }
    }
}
