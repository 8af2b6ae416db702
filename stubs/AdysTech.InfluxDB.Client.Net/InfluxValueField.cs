// Stand-in for the AdysTech InfluxDB client (AdysTech.InfluxDB.Client.Net), written from its callers in src/PlantScreen/Services/Influx.
using System;

namespace AdysTech.InfluxDB.Client.Net
{
	/// <summary>A field value of any type, so that one point can carry fields of different types</summary>
	public class InfluxValueField : IComparable, IComparable<InfluxValueField>
	{
		public IComparable Value { get; private set; }

		public InfluxValueField(IComparable value)
		{
			Value = value;
		}

		public int CompareTo(object obj)
		{
			var other = obj as InfluxValueField;
			return Value.CompareTo(other != null ? other.Value : obj);
		}

		public int CompareTo(InfluxValueField other)
		{
			return Value.CompareTo(other.Value);
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
