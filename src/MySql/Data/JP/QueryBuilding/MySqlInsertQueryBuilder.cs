/*
 * Renders the collected column and value pairs in MySQL's 'INSERT INTO table SET col=@p_col, ...'
 * form. GetParamClause rebuilds QueryParams from scratch on each call, one MySqlParameter per
 * pair, so BuildQuery must run before the parameters are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// MySql用InsertQuery構築子.
    /// </summary>
    public class MySqlInsertQueryBuilder : InsertQueryBuilder
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MySqlInsertQueryBuilder(string tableName)
            : base(tableName)
        {
        }

        /// <summary>
        /// SQL文字列を生成する.
        /// </summary>
        public override string BuildQuery()
        {
            // Example: pairs (name, 'a') and (age, 3) on table t give 'INSERT INTO t SET
            // name=@p_name, age=@p_age' with @p_name='a' and @p_age=3. With no pairs, nothing
            // follows SET.
            return String.Format(
                "INSERT INTO {0} SET {1}",
                this.TableName,
                GetParamClause());
        }

        /// <summary>
        /// SQLパラメータ部分を取得する.
        /// </summary>
        protected string GetParamClause()
        {
            List<string> paramClauses = new List<string>();
            this.QueryParams.Clear();
            foreach (var paramPair in this.ParamPairs)
            {
                // 自動生成されたパラメータ名
                string paramName = string.Format("@p_{0}", paramPair.ColumnName);
                // DBに挿入するための値はパラメータ名と共に保持しておく
                this.QueryParams.Add(new MySqlParameter(paramName, paramPair.ColumnValue));

                // パラメータ節を作る
                string paramClause = string.Format("{0}={1}",
                    paramPair.ColumnName,
                    paramName);
                paramClauses.Add(paramClause);
            }
            // 各パラメータ節をつなげる
            return string.Join(", ", paramClauses);
        }
    }
}
