/*
 * Groups typed properties that together describe one item, each created against a service. Every
 * member name is the caller's base name with a suffix appended. For base "L1", a Light creates
 * "L1percent", "L1state", "L1fail" and "L1date", and its bool props start as false. IntInput and
 * DoubleInput are themselves the value property and add Min and Max siblings.
 */
using SOLRENEX.ServiceModel.MsgBus.Client;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Welravik.ClientServices
{
	public class Light
	{
		public DoubleProp Percent { get; private set; }

		public BoolProp State { get; private set; }

		public BoolProp Fail { get; private set; }

		public TextProp Date { get; private set; }

        /// <summary>
        /// The suffix is appended with no separator, so any separator must already end the name
        /// argument.
        /// </summary>
        public Light(IService service, string name)
        {
            Percent = new DoubleProp(service, name + "percent");
            State = new BoolProp(service, name + "state", false);
            Fail = new BoolProp(service, name + "fail", false);
            Date = new TextProp(service, name + "date");
        }
	}
	
	public class EBoolProp
	{
		public BoolProp State { get; private set; }

		public TextProp Date { get; private set; }
		
		public EBoolProp(IService service, string name)
		{
			State = new BoolProp(service, name + "state", false);
			Date = new TextProp(service, name + "date");
		}
	}

	public class EStateProp
	{
		public IntProp State { get; private set; }

		public TextProp Date { get; private set; }

		public EStateProp(IService service, string name)
		{
			State = new IntProp(service, name + "state");
			Date = new TextProp(service, name + "date");
		}
	}

    /// <summary>
    /// For name "TempTarget", the value prop is "TempTarget" and its limits are "TempTargetmin" and
    /// "TempTargetmax".
    /// </summary>
    public class IntInput : IntProp
    {
        public IntProp Min;
        public IntProp Max;
        public IntInput(IService service, string name) : base(service, name)
        {
            Min = new IntProp(service, name + "min");
            Max = new IntProp(service, name + "max");
        }
    }

    public class DoubleInput : DoubleProp
    {
        public DoubleProp Min;
        public DoubleProp Max;
        public DoubleInput(IService service, string name)
            : base(service, name)
        {
            Min = new DoubleProp(service, name + "min");
            Max = new DoubleProp(service, name + "max");
        }
    }
}
