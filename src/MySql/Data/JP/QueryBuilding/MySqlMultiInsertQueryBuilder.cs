/*
 * Builds a MySQL multi-row INSERT. The output is a first line 'INSERT INTO table ( col1, col2 )',
 * a line 'VALUES', and then one '( @mi_param_n, ... )' group per row, separated by a comma and a
 * line break. ProcessRowData names each placeholder after the current size of QueryParams and then
 * adds the parameter there. As a result, names stay unique within one builder and follow the order
 * in which the values were processed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// MySql用INSERT構築子
    /// </summary>
    public class MySqlMultiInsertQueryBuilder :
        MultiInsertQueryBuilder
    {
        /// <summary>
        /// 各行の値部分を改行区切りでつなげる
        /// </summary>
        protected static string FormatDataClauses(List<string> rowClauses)
        {
            // Rows are joined with a comma and Environment.NewLine. An empty list gives an empty
            // string, which leaves nothing after VALUES.
            return string.Join("," + Environment.NewLine, rowClauses);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MySqlMultiInsertQueryBuilder(
            string tableName,
            params string[] columns)
            : base(tableName, columns)
        {
        }

        /// <summary>
        /// MySqlのマルチInsertに基づく形でクエリを生成する
        /// </summary>
        public override string BuildQuery()
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendLine(
                String.Format("INSERT INTO {0} {1}",
                this.TableName,
                GetColumnClause()));

            queryBuilder.AppendLine("VALUES");
            queryBuilder.Append(GetValueClause());
            return queryBuilder.ToString();
        }

        /// <summary>
        /// カラム名部を生成する
        /// </summary>
        private string GetColumnClause()
        {
            return "( " + string.Join(", ", this.Columns) + " )";
        }

        /// <summary>
        /// 値部分を生成する
        /// </summary>
        protected virtual string GetValueClause()
        {
            List<string> rowClauses = new List<string>();

            foreach (var row in this.InsertData)
            {
                string rowClause = ProcessRowData(row);
                rowClauses.Add(rowClause);
            }
            return FormatDataClauses(rowClauses);
        }

        /// <summary>
        /// 入力行を処理して個々の項目パラメータを生成する
        /// </summary>
        protected string ProcessRowData(IEnumerable<object> rowData)
        {
            List<string> columnParamNames = new List<string>();
            foreach (var columnValue in rowData)
            {
                // Example: with QueryParams empty at the start and two rows of two values, the
                // placeholders run from @mi_param_0 to @mi_param_3, giving '( @mi_param_0,
                // @mi_param_1 ),' and '( @mi_param_2, @mi_param_3 )'.
                string paramName =
                string.Format("@mi_param_{0}", this.QueryParams.Count);
                MySqlParameter parameter = new MySqlParameter(
                    paramName, columnValue);
                columnParamNames.Add(paramName);
                this.QueryParams.Add(parameter);
            }

            string rowClause =
            "( " + string.Join(", ", columnParamNames) + " )";

            return rowClause;
        }
    }
}
