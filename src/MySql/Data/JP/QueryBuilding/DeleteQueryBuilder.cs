/*
 * Holds the parts of a DELETE statement (the table name, an optional filter and an optional LIMIT)
 * for a derived builder's BuildQuery to assemble. Filtering and Limit start as null, which the
 * MySQL builder reads as no WHERE clause and no LIMIT clause.
 */
using System;
using System.Data.Common;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// Delete文構築子のスーパークラス.
    /// </summary>
    public abstract class DeleteQueryBuilder : QueryBuilder, IDeleteQueryBuilder
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public DeleteQueryBuilder()
        {
            TableName = String.Empty;
            this.Filtering = null;
            this.Limit = null;
        }

        /// <summary>
        /// テーブル名
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// Filter句
        /// </summary>
        public IFilterClause Filtering
        {
            get;
            set;
        }

        /// <summary>
        /// Limit句
        /// </summary>
        public LimitClause Limit
        {
            get;
            set;
        }
    }
}
