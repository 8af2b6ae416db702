/*
 * Base of the statement builders. Each subclass turns its settings into SQL text in BuildQuery and
 * leaves the matching parameters in QueryParams, which starts empty and can be replaced only by
 * subclasses.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// クエリ構築系クラスのスーパークラス.
    /// </summary>
    public abstract class QueryBuilder : IQueryBuilder
    {
        public abstract string BuildQuery();
        public List<DbParameter> QueryParams
        {
            get;
            protected set;
        }

        /// <summary>
        /// QueryBuilderのコンストラクタ.
        /// </summary>
        public QueryBuilder()
        {
            this.QueryParams = new List<DbParameter>();
        }
    }
}
