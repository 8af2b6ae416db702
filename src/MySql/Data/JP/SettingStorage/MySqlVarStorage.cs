/*
 * Loads name and value settings from a MySQL table into the inherited cache. The constructor
 * builds a SELECT that aliases the key and value columns as varName and varValue. LoadValues runs
 * that SELECT through MySqlReaderQuery with this object as the parser, and ParseReader copies each
 * row into Cache.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data.Common;
using System.Text;

namespace MySql.Data.JP.SettingStorage
{
    public class MySqlVarStorage :
        JPSqlVarStorage,
        IParseReader
    {
        public MySqlVarStorage(string connectionString, string tableName)
        : base(connectionString, tableName)
        {
            // KeyColumn and ValueColumn are read here, so they hold the base defaults at this
            // point. Changing them later does not change SelectQuery.
            this.SelectQuery = String.Format(
                "SELECT {0} AS varName, {1} AS varValue FROM {2}",
                KeyColumn, ValueColumn, TableName);
        }

        public override void LoadValues()
        {
            MySqlReaderQuery readerQuery =
                new MySqlReaderQuery(this.ConnectionString);
            readerQuery.Query = this.SelectQuery;
            readerQuery.ExecuteReader(this);
        }

        public override void SaveValues()
        {
            throw new NotImplementedException();
        }

        public override void ParseReader(DbDataReader reader)
        {
            while (reader.Read())
            {
                string settingName = reader.GetString("varName");
                string settingValue = reader.GetString("varValue");
                // Indexer assignment means a repeated name keeps the value of the last row read.
                this.Cache[settingName] = settingValue;
            }
        }

        /// <summary>
        /// 接続構築子のMySql用オーバーライド.
        /// </summary>
        /// <returns>MySql用SQL接続情報</returns>
        public override DbConnection BuildConnection()
        {
            return new MySqlConnection(this.ConnectionString);
        }
    }
}
