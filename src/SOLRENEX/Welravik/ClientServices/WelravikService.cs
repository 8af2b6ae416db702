/*
 * Client services for the "welravik" installation. WelravikService holds the status props shared
 * by every variant and sends start and stop commands, reporting success as a bool and logging
 * instead of throwing. WelravikService2 builds per-section props from an XML configuration text.
 * WelravikService3 and WelravikService4 reuse prop objects owned by a PlcService and create only
 * Code and CodeTxt themselves. Every variant passes "welravik" as the service name to the base
 * constructor.
 */
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel;
using System.Collections.Generic;
using System.Xml;
using System;
using SOLRENEX.Welravik.Common;
using SOLRENEX.Utils.Loggers;
using SOLRENEX.Utils;

namespace SOLRENEX.Welravik.ClientServices
{
    public class WelravikService : Service
    {
		private static readonly ILogger logger = Logger.GetLogger<WelravikService>();

		public BoolProp Ready { get; private set; }

		public BoolProp Busy { get; private set; }

		public TextProp Protocol { get; private set; }

		public TextProp Position { get; private set; }

		public TextProp StartTime { get; private set; }

		public TextProp LogicTime { get; private set; }

		public TextProp EndTime { get; private set; }

		public TextProp Description { get; private set; }

        public WelravikService(IChannel<Message> channel, string name)
            : base(channel, name, "welravik")
        {
			Ready = new BoolProp(this, "ready", false);
			Busy = new BoolProp(this, "busy", false);
			Protocol = new TextProp(this, "protocol");
			Position = new TextProp(this, "position");
			StartTime = new TextProp(this, "start");
			LogicTime = new TextProp(this, "logic");
			EndTime = new TextProp(this, "end");
			Description = new TextProp(this, "description");
        }

		/// <summary>
		/// Старт установки
		/// </summary>
		/// <param name="time">Время запуска и ожидания</param>
		public bool StartProtocol(string time)
		{
			// A non-OK reply returns false without logging. Any exception from building or sending
			// the query is logged and also yields false, so callers cannot tell a transport
			// failure from a rejected command.
			try {
				var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, FytoCommand.FytoStart, time);
				var rsp = channel.Query(req);
				return rsp.Error == ErrorCode.OK;
			} 
			catch (Exception e)
			{
				logger.Error(e.Message);
			}
			return false;
		}

		/// <summary>
		/// Follows the same pattern as StartProtocol, with no arguments in the query.
		/// </summary>
		public bool StopProtocol()
		{
			try
			{
				var req = MessageBuilder.CreateQuery(ServiceID, ChannelID, FytoCommand.FytoStop);
				var rsp = channel.Query(req);
				return rsp.Error == ErrorCode.OK;
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
			}
			return false;
		}
    }

	public class WelravikService2 : WelravikService
	{
		public IntProp TempActual { get; private set; }

		public IntInput TempTarget { get; private set; }

		public IntProp RhActual { get; private set; }

		public IntInput RhTarget { get; private set; }

		public IntProp LightActual { get; private set; }

		public IntInput LightTarget { get; private set; }

		public IntProp Code { get; private set; }

		public TextProp CodeTxt { get; private set; }

		public IntProp Flags { get; private set; }

		public Section[] Sections { get; private set; }

		/// <summary>
		/// Here text is the XML configuration, not a name. The base always receives "welravik" as
		/// the name.
		/// </summary>
		public WelravikService2(IChannel<Message> channel, string text) : base(channel, "welravik")
		{
			TempActual = new IntProp(this, "TempActual");
			TempTarget = new IntInput(this, "TempTarget");
			RhActual = new IntProp(this, "RhActual");
			RhTarget = new IntInput(this, "RhTarget");
			LightActual = new IntProp(this, "LightActual");
			LightTarget = new IntInput(this, "LightTarget");
			Flags = new IntProp(this, "Flags");
			Code = new IntProp(this, "Code");
			CodeTxt = new TextProp(this, "CodeTxt");
			var xcfg = new XmlConfig();
			xcfg.ReadFrom(text);
			GenerateSections(xcfg);
		}

		/// <summary>
		/// Creates one Section per element from GetCfgSections, in the order returned. Each
		/// section's name attribute becomes the prefix of its prop names, and a missing attribute
		/// gives an empty prefix.
		/// </summary>
		private void GenerateSections(XmlConfig xcfg)
		{
			var secs = new List<Section>();
			var sections = xcfg.GetCfgSections();
			foreach (var el in sections)
			{
				var sname = el.GetAttribute("name");
				secs.Add(new Section(this, sname, el));
			}
			Sections = secs.ToArray();
		}

		public class Section
		{
			public NamedBool Disable { get; private set; }

			public NamedBool[] Lights { get; private set; }

			public IntProp Temperature { get; private set; }

			public IntProp Humidity { get; private set; }

			public IntProp Light { get; private set; }

			/// <summary>
			/// Walks only the element children, skipping text and comment nodes. For a plcbool, a
			/// name containing "global-disable" becomes Disable, and one containing both "light"
			/// and "disable" is added to Lights. For a plcint, a name containing "temperature",
			/// "humidity" or "light" fills that slot, and a later match overwrites an earlier one.
			/// The matching includes the section prefix, so with sec "light1" every plcint name
			/// contains "light" and the last one ends up in Light.
			/// </summary>
			public Section(IService service, string sec, XmlElement el)
			{
				var lights = new List<NamedBool>();
				foreach (XmlNode item in el)
				{
					if (item.NodeType == XmlNodeType.Element)
					{
						var eitem = (XmlElement)item;
						if (eitem.Name == "plcbool")
						{
							var name = eitem.GetAttribute("name");
							var caption = eitem.GetAttribute("caption");
							var type = eitem.GetAttribute("type"); 
							var nb = new NamedBool(service, sec+name, caption);
							if (nb.Name.Contains("global-disable")) Disable = nb;
							if (nb.Name.Contains("light") && nb.Name.Contains("disable")) lights.Add(nb);
						}
						if (eitem.Name == "plcint")
						{
							var name = eitem.GetAttribute("name");
							var ip = new IntProp(service, sec + name);
							if (ip.Name.Contains("temperature")) Temperature = ip;
							if (ip.Name.Contains("humidity")) Humidity = ip;
							if (ip.Name.Contains("light")) Light = ip; 
						}
					}
				}
				// Lights keeps document order. Disable, Temperature, Humidity and Light stay null
				// when no element matched them.
				Lights = lights.ToArray(); 
			}

			/// <summary>
			/// A bool prop that starts as false and carries the caption attribute from the XML for
			/// display.
			/// </summary>
			public class NamedBool : BoolProp
			{
				public string Caption { get; private set; }
				
				public NamedBool(IService service, string name, string caption) : base(service, name, false)
				{
					Caption = caption;
				}
			}

		}
	}

    /// <summary>
    /// Environment and light props here are the same objects held by the PlcService, not new ones,
    /// so they are shared with it.
    /// </summary>
    public class WelravikService3 : WelravikService
    {
        public IntProp TempActual { get; private set; }

        public IntInput TempTarget { get; private set; }

        public IntProp RhActual { get; private set; }

        public IntInput RhTarget { get; private set; }

        public IntProp Code { get; private set; }

        public TextProp CodeTxt { get; private set; }

        public Light[] White { get; private set; }

        public Light[] Infra { get; private set; }

        public Light[] UV { get; private set; }

        public IntProp ConsumPeriod { get; private set; }

        public IntProp ConsumAll { get; private set; }

        public BoolProp ConsumReset { get; private set; }

        public WelravikService3(IChannel<Message> channel, string text, PlcService plc)
            : base(channel, "welravik")
        {
            TempActual = plc.TempActual;
            TempTarget = plc.TempTarget;
            RhActual = plc.RhActual;
            RhTarget = plc.RhTarget;
            Code = new IntProp(this, "Code");
            CodeTxt = new TextProp(this, "CodeTxt");
			var xcfg = new XmlConfig();
            xcfg.ReadFrom(text);
            // White and Infra each hold 12 lights and UV holds 4, in numeric order, so index 0 is
            // Light1, Infra1 or UV1.
            White = new Light[] { plc.Light1, plc.Light2, plc.Light3, plc.Light4, plc.Light5, plc.Light6, plc.Light7, plc.Light8, plc.Light9, plc.Light10, plc.Light11, plc.Light12 };
            Infra = new Light[] { plc.Infra1, plc.Infra2, plc.Infra3, plc.Infra4, plc.Infra5, plc.Infra6, plc.Infra7, plc.Infra8, plc.Infra9, plc.Infra10, plc.Infra11, plc.Infra12 };
            UV = new Light[] { plc.UV1, plc.UV2, plc.UV3, plc.UV4};
            ConsumPeriod = plc.ConsumPeriod;
            ConsumAll = plc.ConsumAll;
            ConsumReset = plc.ConsumReset;
        }
    }

    /// <summary>
    /// Takes two temperature channels, standby mode and consumption props from the PlcService, so
    /// they are shared with it. Only Code and CodeTxt are created against this service.
    /// </summary>
    public class WelravikService4 : WelravikService
    {
        public IntProp TempActual1 { get; private set; }

        public IntInput TempTarget1 { get; private set; }

        public IntProp TempActual2 { get; private set; }

        public IntInput TempTarget2 { get; private set; }

        public IntProp Code { get; private set; }

        public TextProp CodeTxt { get; private set; }

        public IntProp ConsumPeriod { get; private set; }

        public IntProp ConsumAll { get; private set; }

        public BoolProp ConsumReset { get; private set; }

		public BoolProp StanbyMode { get; private set; }

        public WelravikService4(IChannel<Message> channel, string text, PlcService plc)
            : base(channel, "welravik")
        {
			TempActual1 = plc.TempActual1;
			TempTarget1 = plc.TempTarget1;
			TempActual2 = plc.TempActual2;
			TempTarget2 = plc.TempTarget2;
			StanbyMode = plc.StanbyMode;
			Code = new IntProp(this, "Code");
			CodeTxt = new TextProp(this, "CodeTxt");
			var xcfg = new XmlConfig();
			xcfg.ReadFrom(text);
			ConsumPeriod = plc.ConsumPeriod;
			ConsumAll = plc.ConsumAll;
			ConsumReset = plc.ConsumReset;
        }
    }
}
