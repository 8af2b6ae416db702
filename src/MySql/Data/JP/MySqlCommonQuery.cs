/*
 * Holds the state shared by the query runner classes: a connection string, the SQL text in Query,
 * and a list of DbParameter objects that the derived classes attach to a MySqlCommand when they
 * run. Both constructors leave every property non-null, with empty strings and an empty parameter
 * list. A static helper builds a TCP connection string from separate server settings.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace MySql.Data.JP
{
    /// <summary>
    /// 共通処理群
    /// </summary>
    public abstract class MySqlCommonQuery
    {
        public static string GetMySqlConnectionString(
            string address,
            uint port,
            string dbName,
            string user,
            string password)
        {
            // Each call starts from a fresh builder, so only the five given settings and the
            // protocol are set, and every other option keeps the builder's default.
            MySqlConnectionStringBuilder connStrBuilder =
                new MySqlConnectionStringBuilder();
            connStrBuilder.Server = address;
            connStrBuilder.Port = port;
            connStrBuilder.Database = dbName;
            connStrBuilder.UserID = user;
            connStrBuilder.Password = password;
            connStrBuilder.ConnectionProtocol =
                MySqlConnectionProtocol.Tcp;

            return connStrBuilder.ConnectionString;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MySqlCommonQuery()
        {
            this.ConnectionString = String.Empty;
            this.Query = String.Empty;
            this.Parameters = new List<DbParameter>();
        }

        /// <summary>
        /// コンストラクタ2.
        /// 接続先データベースの設定文字列を受け取る.
        /// </summary>
        /// <param name="connectionString">接続先データベース設定文字列</param>
        public MySqlCommonQuery(string connectionString)
            : this()
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// 接続先データベース設定文字列
        /// </summary>
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        // SQLクエリ文字列
        // Queryに対してParametersを使ってクエリ文を構築する
        /// </summary>
        public string Query
        {
            get;
            set;
        }

        /// <summary>
        /// SQLクエリ中のパラメータ
        /// </summary>
        public List<DbParameter> Parameters
        {
            get;
            set;
        }

        public void AddParameter(string parameterName, object value)
        {
            // Duplicate names are not checked, so a second call with the same name adds a second
            // entry.
            var parameter = new MySqlParameter(parameterName, value);
            this.Parameters.Add(parameter);
        }

        public void AddParameters(IEnumerable<DbParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                // Only the name and value of each incoming parameter are used to build a new
                // MySqlParameter, so settings such as type, size or direction are not carried
                // over.
                AddParameter(parameter.ParameterName, parameter.Value);
            }
        }
    }
}
