// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact is Windows-only and not served):
// a connection to the .sdf file kept as an SQLite database through Mono.Data.Sqlite.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Passes each member on to the SqliteConnection it wraps, which commands and transactions
	/// reach through Inner. BeginTransaction ignores the isolation level it is given, unlike SQL
	/// Server Compact, which starts the transaction at that level.
	/// </summary>
	public class SqlCeConnection : DbConnection
	{
		internal readonly SqliteConnection Inner;

		public SqlCeConnection() : this(string.Empty) { }

		public SqlCeConnection(string connectionString)
		{
			Inner = new SqliteConnection(connectionString);
		}

		public override string ConnectionString
		{
			get { return Inner.ConnectionString; }
			set { Inner.ConnectionString = value; }
		}

		public override string Database { get { return Inner.Database; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }

		public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
		public override void Open() { Inner.Open(); }
		public override void Close() { Inner.Close(); }

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new SqlCeTransaction(this, Inner.BeginTransaction());
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlCeCommand(null, this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
