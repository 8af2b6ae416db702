// Stand-in for the AdysTech InfluxDB client (AdysTech.InfluxDB.Client.Net), written from its callers in 001_Server.
namespace AdysTech.InfluxDB.Client.Net
{
	/// <summary>A retention policy of a database, as SHOW RETENTION POLICIES lists it</summary>
	public class InfluxRetentionPolicy
	{
		public string Name { get; set; }
	}
}
