/*
 * Extends a base SELECT text with optional WHERE, GROUP BY, ORDER BY and LIMIT parts, appended in
 * that fixed order as SQL requires. Each part is added only when its property is set and its
 * builder returns non-empty text. Only the filter contributes parameters, which BuildQuery copies
 * into QueryParams after clearing it. SqlIO.FillData sets a parser's SelectQuery as BaseQuery
 * through the ISelectQueryBuilder interface.
 */
using System.Collections.Generic;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// MySql用SELECT文構築子.
    /// </summary>
    public class MySqlSelectQueryBuilder : BaseQueryBuilder, ISelectQueryBuilder
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MySqlSelectQueryBuilder()
        {
            // 初期化
            Filtering = null;
            GroupBy = null;
            Sorting = null;
            Limit = null;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary><param name="baseQuery">基本クエリ</param>
        public MySqlSelectQueryBuilder(string baseQuery)
            : this()
        {
            BaseQuery = baseQuery;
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
        /// Group句
        /// </summary>
        public IGroupClause GroupBy
        {
            get;
            set;
        }

        /// <summary>
        /// Sorting句
        /// </summary>
        public ISortingClause Sorting
        {
            get;
            set;
        }

        /// <summary>
        /// Limit句
        /// </summary>
        public SelectLimitClause Limit
        {
            get;
            set;
        }

        /// <summary>
        /// SELECT文の構築
        /// </summary><returns>構築済みの文字列</returns>
        public override string BuildQuery()
        {
            // BaseQuery is used as is, so it must not already contain a WHERE clause or any later
            // clause, or the appended parts would repeat them.
            string query = this.BaseQuery;
            // Clearing first keeps repeated builds from accumulating the parameters of earlier
            // calls.
            this.QueryParams.Clear();

            // フィルタ句
            if (this.Filtering != null)
            {
                string filterClause = this.Filtering.BuildFilterClause();
                if (!string.IsNullOrEmpty(filterClause))
                {
                    query += " WHERE " + filterClause;
                    this.QueryParams.AddRange(
                        this.Filtering.SqlDataParameters);
                }
            }

            // Group句
            if (this.GroupBy != null)
            {
                string groupClause = this.GroupBy.GetGroupClause();
                if (!string.IsNullOrEmpty(groupClause))
                {
                    query += " GROUP BY " + groupClause;
                }
            }
            // Sorting句
            if (this.Sorting != null)
            {
                string sortClause = this.Sorting.GetSortingClause();
                if (!string.IsNullOrEmpty(sortClause))
                {
                    query += " ORDER BY " + sortClause;
                }
            }

            // Limit句
            if (this.Limit != null)
            {
                // Example: base 'SELECT * FROM t', filter 'a = @f_a_3', sorting 'a DESC' and
                // SelectLimitClause(10, 20) give 'SELECT * FROM t WHERE a = @f_a_3 ORDER BY a DESC
                // LIMIT 20, 10'.
                string limitClause = this.Limit.BuildLimitClause();
                if (!string.IsNullOrEmpty(limitClause))
                {
                    query += " LIMIT " + limitClause;
                }
            }

            return query;
        }
    }
}
