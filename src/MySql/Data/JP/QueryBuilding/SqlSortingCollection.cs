/*
 * Joins the ORDER BY text of its items with ', ' in list order, so the first item is the primary
 * sort key, for example 'name ASC, id DESC'. An empty collection yields an empty string, which the
 * SELECT builder leaves out.
 */
using System.Collections.Generic;
using System.Linq;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// 並び替え定義のコレクションクラス.
    /// </summary>
    public class SqlSortingCollection :
        List<ISortingClause>,
        ISortingClause
    {
        /// <summary>
        /// 並び替え用の文字列を構築する.
        /// </summary>
        /// <returns>構築済み文字列</returns>
        public string GetSortingClause()
        {
            List<string> sortStrings = new List<string>();
            foreach (var sortTuple in this)
            {
                sortStrings.Add(sortTuple.GetSortingClause());
            }

            return string.Join(", ", sortStrings);
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SqlSortingCollection()
        {
        }
    }
}
