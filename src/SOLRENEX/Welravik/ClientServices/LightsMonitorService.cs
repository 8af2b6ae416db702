/*
 * Client for the "lights-monitor" service that reads and sets uptime counters. Both methods query
 * through the channel field and turn a non-OK reply into an exception whose message is the reply's
 * first parameter. They log that message and rethrow it.
 */
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Utils.Loggers;
using System;

namespace SOLRENEX.Welravik.ClientServices
{
    public class LightsMonitorService : Service
    {
		public static readonly string SERVICE_TYPE_NAME = "lights-monitor";

		private static readonly ILogger logger = Logger.GetLogger(typeof(LightsMonitorService));

        public LightsMonitorService(IChannel<Message> channel, string name) : base(channel, name, SERVICE_TYPE_NAME)
        {
        }

		public string ReadUptimes()
		{
			try
			{
				var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, LightsMonitorCommand.ReadMotoHours);
				var rsp = channel.Query(req);
				// The first reply parameter has two roles: it is the error text on failure and the
				// uptime text that is returned on success.
				if (rsp.Error != ErrorCode.OK) throw new Exception(rsp.GetParam<string>(0));
				return rsp.GetParam<string>(0);
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
				throw;
			}
		}

		public void SetUptime(string type, int index, int uptime)
		{
			try
			{
				// Converts the type name to an id before sending. The query carries id, index and
				// uptime in that order.
				var typeId = LightType.GetId(type);
				var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, LightsMonitorCommand.SetMotoHour, typeId, index, uptime);
				var rsp = channel.Query(req);
				if (rsp.Error != ErrorCode.OK) throw new Exception(rsp.GetParam<string>(0));
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
				throw;
			}
		}
    }
}
