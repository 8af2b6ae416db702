// Stand-in for the AdysTech InfluxDB client (AdysTech.InfluxDB.Client.Net), written from its callers in src/PlantScreen/Services/Influx.
// It talks to an InfluxDB 1.x server over its HTTP API: /query for statements, /write for line protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace AdysTech.InfluxDB.Client.Net
{
	/// <summary>Client of one InfluxDB 1.x server</summary>
	public class InfluxDBClient
	{
		private readonly HttpClient client;

		private readonly string InfluxUrl;

		public InfluxDBClient(string InfluxUrl, string UserName, string Password)
		{
			this.InfluxUrl = InfluxUrl.TrimEnd('/');
			client = new HttpClient(new HttpClientHandler { UseProxy = false });
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
				Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)));
		}

		/// <summary>Creates the database (nothing happens if it exists); true when the server accepted it</summary>
		public async Task<bool> CreateDatabaseAsync(string dbName)
		{
			var json = await QueryAsync(HttpMethod.Post, null, "CREATE DATABASE \"" + dbName + "\"").ConfigureAwait(false);
			return json["results"]?[0]?["error"] == null;
		}

		/// <summary>The retention policies of a database</summary>
		public async Task<List<InfluxRetentionPolicy>> GetRetentionPoliciesAsync(string dbName)
		{
			var json = await QueryAsync(HttpMethod.Get, dbName, "SHOW RETENTION POLICIES ON \"" + dbName + "\"").ConfigureAwait(false);
			var series = json["results"]?[0]?["series"]?[0];
			var list = new List<InfluxRetentionPolicy>();
			if (series == null)
				return list;
			var nameIndex = series["columns"].Values<string>().ToList().IndexOf("name");
			foreach (var row in series["values"])
				list.Add(new InfluxRetentionPolicy { Name = (string)row[nameIndex] });
			return list;
		}

		/// <summary>Writes one point; true when the server stored it</summary>
		public async Task<bool> PostPointAsync<T>(string dbName, InfluxDatapoint<T> point)
			where T : IComparable, IComparable<T>
		{
			var url = InfluxUrl + "/write?db=" + Uri.EscapeDataString(dbName)
				+ "&precision=" + InfluxDatapoint<T>.PrecisionParam(point.Precision);
			if (point.Retention != null)
				url += "&rp=" + Uri.EscapeDataString(point.Retention.Name);
			var content = new StringContent(point.ConvertToInfluxLineProtocol(), Encoding.UTF8, "text/plain");
			var response = await SendAsync(new HttpRequestMessage(HttpMethod.Post, url) { Content = content }).ConfigureAwait(false);
			if (response.StatusCode == HttpStatusCode.NoContent)
				return true;
			var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (response.StatusCode == HttpStatusCode.BadRequest)
				throw new InvalidOperationException("InfluxDB refused the point: " + body);
			return false;
		}

		private async Task<JObject> QueryAsync(HttpMethod method, string dbName, string query)
		{
			var url = InfluxUrl + "/query?q=" + Uri.EscapeDataString(query);
			if (dbName != null)
				url += "&db=" + Uri.EscapeDataString(dbName);
			var response = await SendAsync(new HttpRequestMessage(method, url)).ConfigureAwait(false);
			var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
				throw new InvalidOperationException("InfluxDB query failed: " + body);
			return JObject.Parse(body);
		}

		private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
		{
			HttpResponseMessage response;
			try
			{
				response = await client.SendAsync(request).ConfigureAwait(false);
			}
			catch (HttpRequestException e)
			{
				throw new ServiceUnavailableException("InfluxDB at " + InfluxUrl + " can't be reached", e);
			}
			if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
				throw new UnauthorizedAccessException("InfluxDB refused the login");
			if (response.StatusCode == HttpStatusCode.ServiceUnavailable || response.StatusCode == HttpStatusCode.BadGateway)
				throw new ServiceUnavailableException();
			return response;
		}
	}
}
