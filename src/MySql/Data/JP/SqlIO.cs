/*
 * Base for database access objects. Subclasses supply BuildConnection, and CheckAvailability opens
 * and closes one connection to test it. FillData runs a parser's SELECT, extended by a query
 * builder, and hands the rows to that parser.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using MySql.Data.JP.QueryBuilding;

namespace MySql.Data.JP
{
    /// <summary>
    /// SQLの入出力を司る箱
    /// 文字列を渡してやり、
    /// その文字列を元にエンティティをデータから作る
    /// </summary>
    public abstract class SqlIO : IDbIO
    {

        public abstract DbConnection BuildConnection();

        public SqlIO()
        {
        }

        public SqlIO(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// 接続文字列
        /// </summary>
        public string ConnectionString
        {
            get;
            set;
        }

        public string ResultMessage
        {
            get;
            protected set;
        }

        public bool CheckAvailability()
        {
            try
            {
                using (DbConnection conn = this.BuildConnection())
                {
                    conn.Open();
                    conn.Close();
                    ResultMessage = "SqlIO.CheckAvailability -> OK";
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception while building or opening the connection is caught here and its
                // message kept in ResultMessage, so the caller gets false instead of an exception.
                ResultMessage = "SqlIO.CheckAvailability -> Excp: " +
                        ex.Message;
                return false;
            }
        }

        protected T FillData<
            T>(ref T parser, ISelectQueryBuilder builder)
            where T : IParseReader
        {
            // StatementBuilderを使ってどんな文を使うかの情報は外部にしておく
            builder.BaseQuery = parser.SelectQuery;
            MySqlReaderQuery readerQuery = new MySqlReaderQuery(this.ConnectionString);
            // The builder's BaseQuery was just overwritten with the parser's SelectQuery, so
            // anything set on it earlier is lost. QueryParams is read only after BuildQuery has
            // refreshed it.
            readerQuery.Query = builder.BuildQuery();
            readerQuery.Parameters.AddRange(builder.QueryParams);
            readerQuery.ExecuteReader(parser);

            return parser;
        }
    }
}
