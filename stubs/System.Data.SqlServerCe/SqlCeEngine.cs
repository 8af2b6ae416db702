// Stand-in for System.Data.SqlServerCe.SqlCeEngine (SQL Server Compact is Windows-only and not served):
// CreateDatabase makes the empty database file named by "Data Source" as an SQLite file (Mono.Data.Sqlite).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeEngine
	{
		private readonly string connectionString;

		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public void CreateDatabase()
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			SqliteConnection.CreateFile((string)builder["Data Source"]);
		}
	}
}
