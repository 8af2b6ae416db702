/*
 * Renders GROUP BY lists. SqlGroupBy returns its single column name as written, and
 * SqlGroupClauseCollection joins the text of its items, whether single columns or nested
 * collections, with ', '. An empty collection gives an empty string, which the SELECT builder
 * treats as no GROUP BY.
 */
using System.Collections.Generic;
using System.Linq;

namespace MySql.Data.JP.QueryBuilding
{
    public class SqlGroupBy : IGroupClause
    {
        private string ColumnName;

        public SqlGroupBy(string columnName)
        {
            this.ColumnName = columnName;
        }

        public string GetGroupClause()
        {
            return this.ColumnName;
        }
    }

    /// <summary>
    /// 問い合わせ結果をまとめる操作群
    /// </summary>
    public class SqlGroupClauseCollection : List<IGroupClause>, IGroupClause
    {
        /// <summary>
        /// 問い合わせ結果をまとめるDB上での命令文を構築する
        /// </summary>
        /// <returns>DB上での問い合わせ結果まとめ命令文字列</returns>
        public string GetGroupClause()
        {
            List<string> groupStrings = new List<string>();
            foreach (var group in this)
            {
                groupStrings.Add(group.GetGroupClause());
            }

            return string.Join(", ", groupStrings);
        }
    }
}
