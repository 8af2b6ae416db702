/*
 * Holds the target table, the column list and the rows for an INSERT of several rows in one
 * statement. Each MultiInsertRow is a plain list of values whose order and count are meant to
 * match Columns. The private parameterless constructor only creates the empty collections for the
 * public constructor.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// マルチテーブルインサート用のクエリ構築子のスーパークラススーパー
    /// </summary>
    public abstract class MultiInsertQueryBuilder :
        BaseQueryBuilder,
        IInsertQueryBuilder
    {
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        private MultiInsertQueryBuilder()
        {
            this.TableName = string.Empty;
            this.Columns = new List<string>();
            this.InsertData = new List<MultiInsertRow>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MultiInsertQueryBuilder(
            string tableName,
            params string[] columns)
            : this()
        {
            this.TableName = tableName;
            // Columns from the params array are appended in the order given. With no column
            // arguments the list stays empty.
            this.Columns.AddRange(columns);
        }

        /// <summary>
        /// 対象テーブル名
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// 対象カラム
        /// </summary>
        public List<string> Columns
        {
            get;
            set;
        }

        /// <summary>
        /// 入力データリスト
        /// </summary>
        public List<MultiInsertRow> InsertData
        {
            get;
            set;
        }
    }

    public class MultiInsertRow : List<object>
    {
        public MultiInsertRow()
        {
        }
    }
}
