/*
 * Exposes the controller's values as typed property objects on one message-bus client Service that
 * is built over a caller-supplied channel. The constructor creates every object exactly once and
 * hands each one this service and a string key. Because the setters are private, callers can hold
 * on to these references. The members fall into groups: Light objects for white, infrared and UV
 * outputs, IntProp/IntInput pairs for readings and targets, and Bool, EBool, EState and Long props
 * for modes, filters, fans, faults and consumption.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus;
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Utils;

namespace SOLRENEX.Welravik.ClientServices
{
    /// <summary>
    /// Passes the fixed string "plc" for both string arguments of the base constructor. The storage
    /// and spectrum services instead take a caller-supplied name, so every PlcService is built with
    /// the same names.
    /// </summary>
    public class PlcService : SOLRENEX.ServiceModel.MsgBus.Client.Service
    {
        /// <summary>
        /// Light1 to Light12 are bound to the keys "White1" to "White12", not "Light1" and so on,
        /// so searching for the property name will not find its key, and the numbers must stay
        /// matched (Light7 goes with "White7").
        /// </summary>
        public Light Light1 { get; private set; }
        public Light Light2 { get; private set; }
        public Light Light3 { get; private set; }
        public Light Light4 { get; private set; }
        public Light Light5 { get; private set; }
        public Light Light6 { get; private set; }
        public Light Light7 { get; private set; }
        public Light Light8 { get; private set; }
        public Light Light9 { get; private set; }
        public Light Light10 { get; private set; }
        public Light Light11 { get; private set; }
        public Light Light12 { get; private set; }
        /// <summary>
        /// The Infra and UV members use keys that are identical to their property names.
        /// </summary>
        public Light Infra1 { get; private set; }
        public Light Infra2 { get; private set; }
        public Light Infra3 { get; private set; }
        public Light Infra4 { get; private set; }
        public Light Infra5 { get; private set; }
        public Light Infra6 { get; private set; }
        public Light Infra7 { get; private set; }
        public Light Infra8 { get; private set; }
        public Light Infra9 { get; private set; }
        public Light Infra10 { get; private set; }
        public Light Infra11 { get; private set; }
        public Light Infra12 { get; private set; }
        public Light UV1 { get; private set; }
        public Light UV2 { get; private set; }
        public Light UV3 { get; private set; }
        public Light UV4 { get; private set; }
        /// <summary>
        /// Each Actual reading is an IntProp and its matching Target is an IntInput;
        /// TempActual1/TempTarget1 and TempActual2/TempTarget2 below follow the same pairing.
        /// </summary>
        public IntProp TempActual { get; private set; }
        public IntInput TempTarget { get; private set; }
        public IntProp RhActual { get; private set; }
        public IntInput RhTarget { get; private set; }
        public BoolProp SafeMode { get; private set; }
        /// <summary>
        /// The key passed in the constructor is spelled "StanbyMode" too; renaming this property
        /// alone would leave that key unchanged.
        /// </summary>
        public BoolProp StanbyMode { get; private set; }
        public EStateProp Filter1 { get; private set; }
        public EStateProp Filter2 { get; private set; }
        public EStateProp Filter3 { get; private set; }
        public EStateProp Filter4 { get; private set; }
        public EStateProp Filter5 { get; private set; }
        public EStateProp Filter6 { get; private set; }
        public EStateProp Filter7 { get; private set; }
        public EBoolProp Fan1 { get; private set; }
        public EBoolProp Fan2 { get; private set; }
        public EBoolProp Fail { get; private set; }
        /// <summary>
        /// LightPanels is the only LongProp here, so it is read through a different property type
        /// from every other member.
        /// </summary>
        public LongProp LightPanels { get; private set; }
        public EStateProp CoolerPressure { get; private set; }
        public EBoolProp CoolerFail { get; private set; }
        public EBoolProp CoolerManual { get; private set; }
        public IntProp ConsumPeriod { get; private set; }
        public IntProp ConsumAll { get; private set; }
        /// <summary>
        /// ConsumReset is a BoolProp that sits beside the two IntProp consumption counters
        /// ConsumPeriod and ConsumAll.
        /// </summary>
        public BoolProp ConsumReset { get; private set; }
        public IntProp TempActual1 { get; private set; }
        public IntInput TempTarget1 { get; private set; }
        public IntProp TempActual2 { get; private set; }
        public IntInput TempTarget2 { get; private set; }

        

        


        /// <summary>
        /// Creates the members in an order that differs from the declaration order: the numbered
        /// temperature pairs come before the filters. Each member is assigned only here.
        /// </summary>
        public PlcService(IChannel<Message> channel) : base(channel, "plc", "plc")
        {
            Light1 = new Light(this, "White1");
            Light2 = new Light(this, "White2");
            Light3 = new Light(this, "White3");
            Light4 = new Light(this, "White4");
            Light5 = new Light(this, "White5");
            Light6 = new Light(this, "White6");
            Light7 = new Light(this, "White7");
            Light8 = new Light(this, "White8");
            Light9 = new Light(this, "White9");
            Light10 = new Light(this, "White10");
            Light11 = new Light(this, "White11");
            Light12 = new Light(this, "White12");
            Infra1 = new Light(this, "Infra1");
            Infra2 = new Light(this, "Infra2");
            Infra3 = new Light(this, "Infra3");
            Infra4 = new Light(this, "Infra4");
            Infra5 = new Light(this, "Infra5");
            Infra6 = new Light(this, "Infra6");
            Infra7 = new Light(this, "Infra7");
            Infra8 = new Light(this, "Infra8");
            Infra9 = new Light(this, "Infra9");
            Infra10 = new Light(this, "Infra10");
            Infra11 = new Light(this, "Infra11");
            Infra12 = new Light(this, "Infra12");
            UV1 = new Light(this, "UV1");
            UV2 = new Light(this, "UV2");
            UV3 = new Light(this, "UV3");
            UV4 = new Light(this, "UV4");
            TempActual = new IntProp(this, "TempActual");
            TempTarget = new IntInput(this, "TempTarget");
            RhActual = new IntProp(this, "RhActual");
            RhTarget = new IntInput(this, "RhTarget");
            SafeMode = new BoolProp(this, "SafeMode");
            StanbyMode = new BoolProp(this, "StanbyMode");            
            TempActual1 = new IntProp(this, "TempActual1");
            TempTarget1 = new IntInput(this, "TempTarget1");
            TempActual2 = new IntProp(this, "TempActual2");
            TempTarget2 = new IntInput(this, "TempTarget2");
            // Filter1 to Filter7 and CoolerPressure share the EStateProp type.
            Filter1 = new EStateProp(this, "Filter1");
            Filter2 = new EStateProp(this, "Filter2");
            Filter3 = new EStateProp(this, "Filter3");
            Filter4 = new EStateProp(this, "Filter4");
            Filter5 = new EStateProp(this, "Filter5");
            Filter6 = new EStateProp(this, "Filter6");
            Filter7 = new EStateProp(this, "Filter7");
            // Fan1, Fan2, Fail, CoolerFail and CoolerManual use EBoolProp, which is separate from
            // the plain BoolProp used by SafeMode, StanbyMode and ConsumReset.
            Fan1 = new EBoolProp(this, "Fan1");
            Fan2 = new EBoolProp(this, "Fan2");
            Fail = new EBoolProp(this, "Fail");
            LightPanels = new LongProp(this, "LightPanels");
            CoolerPressure = new EStateProp(this, "CoolerPressure");
            CoolerFail = new EBoolProp(this, "CoolerFail");
            CoolerManual = new EBoolProp(this, "CoolerManual");
            ConsumPeriod = new  IntProp(this, "ConsumPeriod");
            ConsumAll = new IntProp(this, "ConsumAll");
            ConsumReset = new BoolProp(this, "ConsumReset");

        }

    }
}
