// Stand-in for the AdysTech InfluxDB client (AdysTech.InfluxDB.Client.Net), written from its callers in src/PlantScreen/Services/Influx.
using System;

namespace AdysTech.InfluxDB.Client.Net
{
	/// <summary>InfluxDB can't be reached or answers that it is unavailable</summary>
	public class ServiceUnavailableException : InvalidOperationException
	{
		public ServiceUnavailableException() : base("InfluxDB service is not available") { }

		public ServiceUnavailableException(string message, Exception inner) : base(message, inner) { }
	}
}
