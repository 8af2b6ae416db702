/*
 * Declares two calls, Init and Done, each handed the message-bus server pool service to work
 * against.
 */
using SOLRENEX.Welravik.Common;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Server;

namespace PlantScreen.Services.Influx
{
    interface IInfluxMonitor
    {
        void Init(SOLRENEX.ServiceModel.MsgBus.Server.IPoolService pool);
        void Done(SOLRENEX.ServiceModel.MsgBus.Server.IPoolService pool);
    }
}
