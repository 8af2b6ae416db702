/*
 * Writes one row of configured property values to a table, either on a fixed period or whenever
 * one of the properties changes. Properties are resolved from the pool once, at construction.
 * Start makes sure the table's columns exist and then starts the timer task or subscribes to
 * change events, and Stop ends both. After each insert attempt the storer sets Fail and raises
 * OnAfterInsert.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
	internal class DbTableStorer
	{
		private static readonly ILogger logger = Logger.GetLogger(typeof(DbTableStorer));

		private DbTableConfig tablecfg;
		private IPoolService pool;
		private bool tableUpdated;
		private IDbProvider db;

		public event Action<DbTableStorer> OnAfterInsert;
		public string TableName
		{
			get;
			private set;
		}
		public bool Fail
		{
			get;
			private set;
		}
		private ManualResetEvent signal = new ManualResetEvent(false);
		private List<PropTuple> values = new List<PropTuple>();

		public DbTableStorer(IPoolService pool, DbTableConfig tablecfg, IDbProvider db)
		{
			this.tablecfg = tablecfg;
			this.pool = pool;
			this.db = db;

			this.TableName = tablecfg.Name;
			this.Fail = false;

			LoadVariables();
		}

		public void Start()
		{
			if (db == null)
			{
				return;
			}

			try
			{
				// A failure here is only logged; tableUpdated stays false, so the first StoreRow
				// call retries the column check.
				UpdateTable();
			}
			catch (Exception e)
			{
				logger.Error(e.Message);
			}

			if (tablecfg.AtChange)
			{
				foreach (var item in values)
				{
					item.Prop.OnChange += Prop_OnChange;
				}
			}
			else
			{
				Task.Factory.StartNew(() =>
				{
					// WaitOne returns false on timeout, which stores a row each period, and
					// returns true once Stop sets the signal, which ends the loop.
					while (!signal.WaitOne(tablecfg.Period))
					{
						StoreRow();
					}
				},
				TaskCreationOptions.LongRunning);
			}
		}

		public void Stop()
		{
			signal.Set();
			foreach (var item in values)
			{
				item.Prop.OnChange -= Prop_OnChange;
			}
		}

		private void Prop_OnChange(Property p)
		{
			StoreRow();
		}

		protected void StoreRow()
		{
			try
			{
				if (!tableUpdated)
				{
					UpdateTable();
				}
				StoreValues();
				Fail = false;
				InvokeState();
			}
			catch (Exception e)
			{
				Fail = true;
				logger.Error("Store row: {0}", e.Message);
				InvokeState();
			}
		}

		protected void UpdateTable()
		{
			var columns = tablecfg.Variables.
				Select(item => new ColumnInfo() { Name = item.Column, Type = item.Type });

			db.CheckTable(TableName, columns);
			tableUpdated = true;
		}

		protected void StoreValues()
		{
			db.InsertValues(TableName, values);
		}

		protected void InvokeState()
		{
			try
			{
				// Handler errors are caught here so they cannot reach StoreRow's catch block and
				// mark a good insert as failed.
				if (OnAfterInsert != null)
				{
					OnAfterInsert(this);
				}
			}
			catch (Exception e)
			{
				logger.Error("InvokeState: {0}", e.Message);
			}
		}

		private void LoadVariables()
		{
			var vars = tablecfg.Variables.
				Select(item => new PropTuple(
					item.Column,
					pool.GetProperty(item.Name),
					item.Divide));
			values.AddRange(vars);
		}
	}
}
