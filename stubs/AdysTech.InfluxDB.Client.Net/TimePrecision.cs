// Stand-in for the AdysTech InfluxDB client (AdysTech.InfluxDB.Client.Net), written from its callers in src/PlantScreen/Services/Influx.
namespace AdysTech.InfluxDB.Client.Net
{
	/// <summary>Precision of a point's timestamp, as sent in the write's precision parameter</summary>
	public enum TimePrecision
	{
		Hours = 1,
		Minutes = 2,
		Seconds = 3,
		MilliSeconds = 4,
		MicroSeconds = 5,
		NanoSeconds = 6
	}
}
