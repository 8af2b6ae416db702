/*
 * Collects column and value pairs for a single-row INSERT. The pairs are kept in order in
 * ParamPairs, and a derived builder's BuildQuery turns them into SQL text and parameters. Both
 * AddInsertParam overloads append a new InsertTuple, so the list grows by one per call and
 * duplicates are kept.
 */
using System.Collections.Generic;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// Insert文のパラメータ.
    /// </summary>
    public class InsertTuple
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="columnName">カラム名</param>
        public InsertTuple(string columnName, object value)
        {
            this.ColumnName = columnName;
            this.ColumnValue = value;
        }

        /// <summary>
        /// カラム名
        /// </summary>
        public string ColumnName
        {
            get;
            set;
        }

        public object ColumnValue
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Insert文構築子のスーパークラス.
    /// </summary>
    public abstract class InsertQueryBuilder :
        BaseQueryBuilder,
        IInsertQueryBuilder
    {
        /// <summary>
        /// 挿入するカラムと値の組のリスト.
        /// </summary>
        protected List<InsertTuple> ParamPairs;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="tableName">テーブル名</param>
        public InsertQueryBuilder(string tableName)
        {
            this.TableName = tableName;
            this.ParamPairs =
                new List<InsertTuple>();
        }

        /// <summary>
        /// テーブル名
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        public void AddInsertParam(InsertTuple parameter)
        {
            // A new tuple is built from the given tuple's name and value instead of storing the
            // given one, so later changes to the passed object's properties do not affect the
            // list.
            AddInsertParam(parameter.ColumnName, parameter.ColumnValue);
        }

        public void AddInsertParam(string columnName, object value)
        {
            InsertTuple parameter = new InsertTuple(columnName, value);
            this.ParamPairs.Add(parameter);
        }
    }
}
