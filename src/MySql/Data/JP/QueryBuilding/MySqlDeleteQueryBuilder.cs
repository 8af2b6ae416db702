/*
 * Builds 'DELETE FROM table' and appends a WHERE part and a LIMIT part only when Filtering and
 * Limit are set and produce non-empty text. It collects the filter's parameters into QueryParams
 * for the caller to pass to the command.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// MySql用DELETE文.
    /// </summary>
    public class MySqlDeleteQueryBuilder : DeleteQueryBuilder
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MySqlDeleteQueryBuilder()
        {
        }

        public MySqlDeleteQueryBuilder(string tableName)
        {
            this.TableName = tableName;
        }

        /// <summary>
        /// 削除文を構築する.
        /// </summary>
        /// <returns>構築済み文字列</returns>
        public override string BuildQuery()
        {
            // DELETE文
            string deleteCmd =
                String.Format("DELETE FROM {0}", TableName);
            // QueryParams is cleared on every build, so it reflects only the latest call. With no
            // filter, or a filter that builds to empty text, it stays empty.
            this.QueryParams.Clear();

            // フィルタ句
            if (this.Filtering != null)
            {
                string filterCmd = this.Filtering.BuildFilterClause();
                if (!string.IsNullOrEmpty(filterCmd))
                {
                    // WHERE句
                    deleteCmd += " WHERE " + filterCmd;
                    // The parameters are copied after BuildFilterClause so that they match the
                    // placeholder names just generated.
                    this.QueryParams.AddRange(
                        this.Filtering.SqlDataParameters);
                }
            }

            // LIMIT句
            if (this.Limit != null)
            {
                string limitCmd = this.Limit.BuildLimitClause();
                if (!String.IsNullOrEmpty(limitCmd))
                {
                    deleteCmd += " LIMIT " + limitCmd;
                }
            }

            return deleteCmd;
        }
    }
}
