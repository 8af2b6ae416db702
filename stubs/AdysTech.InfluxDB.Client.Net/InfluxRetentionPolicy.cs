// Stand-in for the AdysTech InfluxDB client (AdysTech.InfluxDB.Client.Net), written from its callers in src/PlantScreen/Services/Influx.
namespace AdysTech.InfluxDB.Client.Net
{
	/// <summary>A retention policy of a database, as SHOW RETENTION POLICIES lists it</summary>
	public class InfluxRetentionPolicy
	{
		public string Name { get; set; }
	}
}
