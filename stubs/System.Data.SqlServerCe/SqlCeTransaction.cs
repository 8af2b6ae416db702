// Stand-in for System.Data.SqlServerCe.SqlCeTransaction (SQL Server Compact is Windows-only and not served):
// an SQLite transaction (Mono.Data.Sqlite) whose Connection is the SqlCeConnection, as LINQ to SQL expects.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeTransaction : DbTransaction
	{
		internal readonly SqliteTransaction Inner;
		private readonly SqlCeConnection connection;

		internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}

		protected override DbConnection DbConnection { get { return connection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

		public override void Commit() { Inner.Commit(); }
		public override void Rollback() { Inner.Rollback(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
