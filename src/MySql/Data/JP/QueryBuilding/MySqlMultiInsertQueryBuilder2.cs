/*
 * Lets rows be added one at a time. AddInsertParams turns each row into its placeholder group and
 * parameters immediately, and BuildQuery later joins only those stored groups, ignoring
 * InsertData.
 */
using System.Collections.Generic;

namespace MySql.Data.JP.QueryBuilding
{
    public class MySqlMultiInsertQueryBuilder2 : MySqlMultiInsertQueryBuilder
    {
        /// <summary>
        /// 各行のデータ生成物を保持する
        /// </summary>
        List<string> RowClauses = new List<string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MySqlMultiInsertQueryBuilder2(string tableName,
            params string[] columns)
            : base(tableName, columns)
        {
        }

        /// <summary>
        /// 行単位でパラメータを生成し、
        /// ローカルリストにも保存する。
        /// 後でビルドする
        /// </summary>
        public void AddInsertParams(params object[] rowValues)
        {
            // The parameters are added to QueryParams at this point, so they already exist before
            // BuildQuery runs.
            string rowClause =
            base.ProcessRowData(rowValues);
            this.RowClauses.Add(rowClause);
        }

        protected override string GetValueClause()
        {
            return FormatDataClauses(this.RowClauses);
        }
    }
}
