/*
 * Holds one process-wide InfluxDBClient for a fixed database and turns its asynchronous writes
 * into blocking calls. The first CreateInstance call, of either overload, builds the instance and
 * fixes its connection settings; later calls return that instance and ignore their arguments.
 * Construction creates the database and loads its retention policies, logging any failure instead
 * of throwing it. TaskExtension unwraps AggregateException so callers see the original exception
 * type.
 */
using AdysTech.InfluxDB.Client.Net;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using static SOLRENEX.Utils.Extensions.XmlExtension;

namespace PlantScreen.Services.Influx
{
	public sealed class InfluxWrapper
	{
		/// <summary>
		/// Names of retention policies, looked up by SetPointRetention.
		/// </summary>
		public const String retentionLog = "180d";
		public const String retention1d = "1d";
		public const String retention7d = "7d";
		private const String dbName = "welravik";
		public static readonly ILogger logger = Logger.GetLogger(typeof(InfluxWrapper));
		private readonly InfluxDBClient influx;
		private List<InfluxRetentionPolicy> policies;
		private bool initialized = false;

		private static InfluxWrapper instance;

		public static InfluxWrapper CreateInstance(XmlNode xcfg)
		{
			// Serializes first-time creation so that concurrent callers share a single instance.
			lock (dbName)
			{
				if (instance == null)
					instance = new InfluxWrapper(xcfg);
				return instance;
			}
		}

		public static InfluxWrapper CreateInstance(string url, string user, string pwd)
		{
			lock (dbName)
			{
				if (instance == null)
					instance = new InfluxWrapper(url, user, pwd);
				return instance;
			}
		}

		private InfluxWrapper(XmlNode xcfg)
		{
			String url = xcfg.ReadTextDef("url", "http://localhost:8086");
			String usr = xcfg.ReadTextDef("login", "telegraf");
			String pwd = xcfg.ReadTextDef("pwd", "telegraf");

			influx = new InfluxDBClient(url, usr, pwd);
			init();
		}

		private InfluxWrapper(String url, String user, String pwd)
		{
			influx = new InfluxDBClient(url, user, pwd);
			init();
		}

		/// <summary>
		/// Only builds the point; nothing is sent until one of the Write methods is called.
		/// Precision defaults to seconds.
		/// </summary>
		public InfluxDatapoint<T>
			CreatePoint<T>(string measurement, DateTime utcTime, TimePrecision precision = TimePrecision.Seconds)
			where T : IComparable, IComparable<T>
		{
			var point = new InfluxDatapoint<T>
			{
				UtcTimestamp = utcTime,
				MeasurementName = measurement,
				Precision = precision
			};
			return point;
		}

		public InfluxDatapoint<T> SetPointRetention<T>(InfluxDatapoint<T> point, String policyName)
			where T : IComparable, IComparable<T>
		{
			// A policy name that is not found leaves the point's retention unchanged.
			var policy = policies.Find(pol => policyName == pol.Name);
			if (null != policy)
				point.Retention = policy;
			return point;
		}

		public Task<Boolean> WritePointAsync<T>(InfluxDatapoint<T> point)
			where T : IComparable, IComparable<T>
		{
			return influx.PostPointAsync(dbName, point);
		}

		public Boolean WritePointSync<T>(InfluxDatapoint<T> point)
			where T : IComparable, IComparable<T>
		{
			// Blocks until the post completes and returns the client's Boolean result. Any
			// exception surfaces unwrapped through WaitAndResult.
			return WritePointAsync(point).WaitAndResult();
		}

		public Boolean WritePoint<T>(InfluxDatapoint<T> point)
			where T : IComparable, IComparable<T>
		{
			// Logs the exception according to its kind and rethrows it. Authorization and
			// availability failures also clear initialized. A false result is logged as a warning
			// and then returned.
			var resp = false;
			try
			{
				resp = WritePointSync(point);
			}
			catch (UnauthorizedAccessException uae)
			{
				initialized = false;
				logger.Error("InfluxDB unauthorized " + uae.ToString());
				throw (uae);
			}
			catch (ServiceUnavailableException sue)
			{
				initialized = false;
				logger.Error("InfluxDB service error " + sue.ToString());
				throw (sue);
			}
			catch (Exception e)
			{
				logger.Error("InfluxDB error " + e.ToString());
				throw (e);
			}

			if (!resp)
				logger.Warn("InfluxDB point not written " + point);

			return resp;
		}

		private void init()
		{
			logger.Debug("InfluxDB initializing...");
			try
			{
				// Policies are loaded only after the database call succeeds. On any failure,
				// policies stays unset and initialized is false.
				initialized = influx.CreateDatabaseAsync(dbName).WaitAndResult();
				if (initialized)
				{
					policies = influx.GetRetentionPoliciesAsync(dbName).WaitAndResult();
				}
				logger.Debug("InfluxDB initialized");
			}
			catch (UnauthorizedAccessException uae)
			{
				initialized = false;
				logger.Error("InfluxDB init unauthorized " + uae.ToString());
			}
			catch (ServiceUnavailableException sue)
			{
				initialized = false;
				logger.Error("InfluxDB init service error " + sue.ToString());
			}
			catch (Exception e)
			{
				initialized = false;
				logger.Error("InfluxDB init error " + e.ToString());
			}
		}
	}


	static class TaskExtension
	{
		public static T WaitAndResult<T>(this Task<T> task)
		{
			try
			{
				task.Wait();
				return task.Result;
			}
			catch (AggregateException e)
			{
				// Rethrowing the inner exception lets callers catch UnauthorizedAccessException or
				// ServiceUnavailableException directly.
				throw e.InnerException;
			}
		}
	}
}
