/*
 * Implements the provider for MySQL through MySql.Data and opens a fresh connection for every
 * operation. Table and column names are backtick-quoted, while values go in as command parameters.
 * Each insert also writes the current time to a date column.
 */
using MySql.Data.MySqlClient;
using SOLRENEX.Utils.Loggers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace SOLRENEX.Welravik.Server.Services.DbStorage
{
	public class MySqlProvider : IDbProvider
	{
		private DbConfig dbConfig;

		public MySqlProvider(DbConfig dbConfig)
		{
			this.dbConfig = dbConfig;
		}

		public DbConnection CreateConnection()
		{
			var builder = new MySqlConnectionStringBuilder()
			{
				Database = dbConfig.Name,
				Server = dbConfig.Address,
				Port = dbConfig.Port,
				UserID = dbConfig.User,
				Password = dbConfig.Password
			};

			return new MySqlConnection(builder.ConnectionString);
		}

		public void InsertValues(string table, IEnumerable<InsertTuple> values)
		{
			using (DbConnection conn = CreateConnection())
			{
				conn.Open();

				// Column names and parameter names come from the same sequence in the same order,
				// so each column lines up with its placeholder.
				var columns = values.Select(item => QuoteName(item.Column)).ToArray();
				var colstr = String.Join(",", columns);

				var pnames = values.Select(item => item.ParamName).ToArray();
				var pnamestr = String.Join(",", pnames);

				var cmdStr = String.Format(
							"INSERT INTO {0} (`date`,{1}) VALUES (@date,{2})",
							QuoteName(table), colstr, pnamestr);

				var cmd = new MySqlCommand(cmdStr, (MySqlConnection)conn);
				// DateTime.Now is the server's local time, not UTC.
				cmd.Parameters.AddWithValue("@date", DateTime.Now);
				foreach (var item in values)
				{
					cmd.Parameters.AddWithValue(item.ParamName, item.Value);
				}

				cmd.ExecuteNonQuery();
			}
		}


		public void CheckTable(string table, IEnumerable<ColumnInfo> columns)
		{
			List<string> list = new List<string>();
			using (DbConnection conn = CreateConnection())
			{
				// information_schema is utf8mb3 on MariaDB, a charset MySql.Data 6.9 cannot read
				var cmdStr = "SELECT CONVERT(COLUMN_NAME USING utf8mb4) AS COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_NAME = @table and TABLE_SCHEMA = @schema";

				conn.Open();
				var cmd = new MySqlCommand(cmdStr, (MySqlConnection)conn);
				cmd.Parameters.AddWithValue("@table", table);
				// The schema is the connection's database, so only the configured database is
				// searched.
				cmd.Parameters.AddWithValue("@schema", conn.Database);
				var reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					string cname = (string)reader["COLUMN_NAME"];
					list.Add(cname);
				}
			}

			// Only columns missing from the table are added, each as a nullable column of the
			// configured type, and existing columns are left as they are. List.Contains compares
			// names exactly, so the case must match the names in the table.
			foreach (var cinfo in columns)
			{
				if (!list.Contains(cinfo.Name))
				{
					var cmdStr = String.Format("ALTER TABLE {0} ADD {1} {2} NULL", QuoteName(table), QuoteName(cinfo.Name), cinfo.Type);
					using (DbConnection conn = CreateConnection())
					{
						conn.Open();
						new MySqlCommand(cmdStr, (MySqlConnection)conn).ExecuteNonQuery();
					}
				}
			}
		}

		public void WriteLog(string table, LogMessage message)
		{
			using (DbConnection conn = CreateConnection())
			{
				conn.Open();
				// The level is stored as its enum name text.
				var cmd = new MySqlCommand(String.Format("INSERT INTO {0} (`date`,`thread_id`,`from`,`level`,`text`) VALUES (@date,@thread_id,@from,@level,@text)", QuoteName(table)), (MySqlConnection)conn);
				cmd.Parameters.AddWithValue("@date", message.Time);
				cmd.Parameters.AddWithValue("@thread_id", message.ThreadID);
				cmd.Parameters.AddWithValue("@from", message.Logger);
				cmd.Parameters.AddWithValue("@level", message.Level.ToString());
				cmd.Parameters.AddWithValue("@text", message.Text);

				cmd.ExecuteNonQuery();
			}
		}

		private static string QuoteName(string name)
		{
			// Doubles any backtick inside the name, so a`b becomes `a``b`.
			return "`" + (name ?? "").Replace("`", "``") + "`";
		}
	}
}
