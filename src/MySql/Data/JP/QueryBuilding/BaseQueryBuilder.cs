using System;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// 基本のクエリ構築子
    /// </summary>
    public abstract class BaseQueryBuilder : QueryBuilder
    {
        /// <summary>
        /// 基本クエリ
        /// </summary>
        public string BaseQuery
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BaseQueryBuilder()
        {
            // Starts empty, not null, so reading it before assignment yields an empty string.
            BaseQuery = String.Empty;
        }
    }
}
