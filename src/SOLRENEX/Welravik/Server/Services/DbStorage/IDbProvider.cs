/*
 * Database operations the storage service needs: opening connections, inserting a row of values,
 * adding missing columns and writing log messages.
 */
using SOLRENEX.Utils.Loggers;
using System.Collections.Generic;
using System.Data.Common;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
	public interface IDbProvider
	{
		DbConnection CreateConnection();
		void InsertValues(string table, IEnumerable<InsertTuple> values);
		void CheckTable(string table, IEnumerable<ColumnInfo> columns);
		void WriteLog(string table, LogMessage message);
	}
}
