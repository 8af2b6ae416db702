// Stand-in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact is Windows-only and not served):
// runs the command text on the SQLite file through Mono.Data.Sqlite and hands back an SqlCeDataReader.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Passes each member on to the SqliteCommand it wraps. Parameters it creates and holds are
	/// therefore SQLite parameters, not the SqlCeParameter objects SQL Server Compact gives, so
	/// casting them to SqlCeParameter fails here.
	/// </summary>
	public class SqlCeCommand : DbCommand
	{
		private readonly SqliteCommand inner = new SqliteCommand();
		private SqlCeConnection connection;
		private SqlCeTransaction transaction;

		public SqlCeCommand() { }

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public override string CommandText
		{
			get { return inner.CommandText; }
			set { inner.CommandText = value; }
		}

		public override int CommandTimeout
		{
			get { return inner.CommandTimeout; }
			set { inner.CommandTimeout = value; }
		}

		public override CommandType CommandType
		{
			get { return inner.CommandType; }
			set { inner.CommandType = value; }
		}

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource
		{
			get { return inner.UpdatedRowSource; }
			set { inner.UpdatedRowSource = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set
			{
				connection = (SqlCeConnection)value;
				inner.Connection = connection == null ? null : connection.Inner;
			}
		}

		protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set
			{
				transaction = (SqlCeTransaction)value;
				inner.Transaction = transaction == null ? null : transaction.Inner;
			}
		}

		public override void Cancel() { inner.Cancel(); }
		public override int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
		public override object ExecuteScalar() { return inner.ExecuteScalar(); }
		public override void Prepare() { inner.Prepare(); }

		protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }

		public new SqlCeDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

		public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SqlCeDataReader(inner.ExecuteReader(behavior));
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
