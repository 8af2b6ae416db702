/*
 * Runs a set of table storers that write pooled property values to a MySQL database, plus an
 * optional database log sink. One provider built from the config is shared by every storer and by
 * the log sink. Each storer reports back after every insert attempt, and the service folds those
 * reports into its own Fail flag.
 */
using SOLRENEX.ServiceModel.MsgBus.Server;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Extensions;
using SOLRENEX.Utils.Loggers;
using System.Collections.Generic;
using System.Data.Common;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
	[ XConfig(typeof(DbStorageServiceConfig)) ]
	public class DbStorageService : Service
	{
		public static readonly string TypeID = "db-storage";

		private static readonly ILogger logger = Logger.GetLogger(typeof(DbStorageService));

		private DbStorageServiceConfig cfg;
		
		private List<DbTableStorer> tableStorers = new List<DbTableStorer>();

		private BoolProp Fail = new BoolProp("Fail", false);

		private DbLogger dbLogger;

		public DbStorageService(IPoolService pool, DbStorageServiceConfig cfg, string path) : base(pool, cfg.Name)
		{
			this.cfg = cfg;
			this.Insert(Fail, true);

			IDbProvider prov = new MySqlProvider(cfg.Db);

			foreach (DbTableConfig tablecfg in cfg.Tables)
			{
				DbTableStorer storer = new DbTableStorer(pool, tablecfg, prov);
				storer.OnAfterInsert += AfterInsert;
				tableStorers.Add(storer);
			}

			var loggercfg = cfg.Logger;
			if (loggercfg != null)
			{
				string table = loggercfg.Table;
				LogLevel level = loggercfg.Level;
				dbLogger = new DbLogger(prov, table, level);
				Logger.Add(dbLogger);
			}
		}

		public override void Start()
		{
			foreach (var sorer in tableStorers)
			{
				sorer.Start();
			}

			base.Start();
		}

		public override void Stop()
		{
			foreach (var sorer in tableStorers)
			{
				sorer.Stop();
			}
			// The sink is registered only when the config has a logger section, so it is removed
			// only in that case.
			if (dbLogger != null)
				Logger.Remove(dbLogger);
			base.Stop();
		}

		private void AfterInsert(DbTableStorer storer)
		{
			if (storer.Fail)
			{
				logger.Error("Error in store row to table:{0}", storer.TableName);
			}

			// Fail is true if any storer's last attempt failed, so one failing table keeps the
			// service flagged until that table succeeds again.
			bool fail = false;
			foreach (var sorer in tableStorers)
			{
				fail |= sorer.Fail;
			}
			Fail.SetModel(fail);
		}
	}
}
