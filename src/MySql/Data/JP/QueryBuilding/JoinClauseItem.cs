/*
 * Describes one table join and renders it as SQL text of the form 'TYPE table ON column1=column2'.
 * A private switch maps the join type to its keyword. The table and both column names are inserted
 * as written, without quoting or parameters. JoinType.None makes the item produce an empty string
 * so it can be left out of a query.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public class JoinClauseItem
    {
        private static string GetJoinTypeString(JoinType joinType)
        {
            string typeString = string.Empty;

            switch (joinType)
            {
                case JoinType.InnerJoin:
                    typeString = "INNER JOIN";
                    break;
                case JoinType.LeftJoin:
                    typeString = "LEFT JOIN";
                    break;
                case JoinType.RightJoin:
                    typeString = "RIGHT JOIN";
                    break;
                case JoinType.OuterJoin:
                    typeString = "FULL OUTER JOIN";
                    break;
                // Any value without a keyword here, None included, maps to an empty string.
                // BuildJoinClause handles None before it gets this far.
                default:
                    typeString = string.Empty;
                    break;
            }

            return typeString;
        }

        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public JoinClauseItem()
        {
            // The default item is a LEFT JOIN with empty names, so building it before setting
            // TableName and both columns gives 'LEFT JOIN  ON ='.
            this.JoinType = JoinType.LeftJoin;
            this.TableName = string.Empty;
            this.Column1 = string.Empty;
            this.Column2 = string.Empty;
        }

        /// <summary>
        /// コンストラクタ2.
        /// </summary>
        /// <param name="joinType">結合方法</param>
        /// <param name="joinedTable">テーブル名</param>
        /// <param name="column1">結合用カラム1</param>
        /// <param name="column2">結合用カラム2</param>
        public JoinClauseItem(JoinType joinType,
            string joinedTable,
            string column1,
            string column2)
        {
            this.JoinType = joinType;
            this.TableName = joinedTable;
            this.Column1 = column1;
            this.Column2 = column2;
        }

        /// <summary>
        /// 結合方法
        /// </summary>
        public JoinType JoinType
        {
            get;
            set;
        }

        /// <summary>
        /// 結合時のテーブル名
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// 結合条件カラム名1
        /// </summary>
        public string Column1
        {
            get;
            set;
        }

        /// <summary>
        /// 結合条件カラム名2
        /// </summary>
        public string Column2
        {
            get;
            set;
        }

        /// <summary>
        /// 構築済みの結合句を生成する
        /// </summary><returns>構築済み結合句文字列</returns>
        public string BuildJoinClause()
        {
            if (this.JoinType == JoinType.None)
            {
                return string.Empty;
            }

            string[] clauseParams =
            {
                GetJoinTypeString(this.JoinType),
                this.TableName,
                this.Column1,
                this.Column2
            };

            // Example: InnerJoin, 'orders', 'users.id' and 'orders.user_id' give 'INNER JOIN
            // orders ON users.id=orders.user_id'. The array fills the four format slots in order.
            return string.Format("{0} {1} ON {2}={3}", clauseParams);
        }
    }
}
