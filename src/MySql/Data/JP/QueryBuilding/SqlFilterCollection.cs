/*
 * Provides two composite filters. SqlFilterCollection combines any IFilterClause items, leaves or
 * nested collections, with AND or OR. It builds each child in turn and merges the children's
 * parameters into its own list by parameter name, and it wraps an OR group in parentheses so the
 * group can sit inside an AND. FilterInClause turns its own list of values into 'column IN ( ...
 * )' or 'NOT IN', with one freshly named MySqlParameter per value.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// Filter定義のコレクションクラス.
    /// </summary>
    public class SqlFilterCollection : List<IFilterClause>, IFilterClause
    {
        /// <summary>
        /// フィルタ．
        /// ANDか　ORか
        /// </summary>
        LogicOperator LogicOperator;

        /// <summary>
        /// コンストラクタ.
        /// </summary><param name="logicOperator">論理演算子</param>
        public SqlFilterCollection(LogicOperator logicOperator)
        {
            this.LogicOperator = logicOperator;
            this.SqlDataParameters = new List<DbParameter>();
        }

        /// <summary>
        /// SQL用のフィルタに関するデータ転写エリア.
        /// addRuleを行った時に動的にパラメータが書き込まれる
        /// SqlDBにパラメータを引き渡すために使われる
        /// </summary>
        public List<DbParameter> SqlDataParameters
        {
            get;
            private set;
        }

        /// <summary>
        /// フィルタ構築処理.
        /// </summary>
        /// <returns>構築済みフィルタ</returns>
        public string BuildFilterClause()
        {
            string filter = string.Empty;
            // Any operator other than And is treated as OR.
            string interMark = (LogicOperator == LogicOperator.And)
                ? " AND "
                : " OR ";

            // Cleared on every build, so the list matches the text just returned. An empty
            // collection returns an empty string and no parameters.
            this.SqlDataParameters.Clear();
            if (this.Count > 0)
            {
                List<string> filterStrings = new List<string>();
                foreach (var sqlFilterClause in this)
                {
                    // Each child is built before its parameters are read, because building
                    // refreshes the child's SqlDataParameters with new placeholder names.
                    filterStrings.Add(sqlFilterClause.BuildFilterClause());

                    // 抽出されたデータをすべて転写する
                    foreach (DbParameter elem in sqlFilterClause.SqlDataParameters)
                    {
                        // 現状のうち同じものがないか確認
                        bool isNewParam = true;
                        foreach (DbParameter existParam in this.SqlDataParameters)
                        {
                            // Parameters are compared by name only. A later parameter with a name
                            // already present is dropped, and the first one's value is kept.
                            if (elem.ParameterName == existParam.ParameterName)
                            {
                                isNewParam = false;
                                break;
                            }
                        }
                        if (isNewParam == true)
                        {
                            this.SqlDataParameters.Add(elem);
                        }
                    }
                }
                // Children that build to an empty string, such as an empty nested collection or an
                // empty IN list, are skipped so that no dangling AND or OR is left.
                filter = string.Join(interMark, filterStrings.Where(s => !string.IsNullOrEmpty(s)));

                if (this.LogicOperator == LogicOperator.Or && filter.Length > 0)
                {
                    // Example: children 'a = @f_a_1' and 'b IS NULL' under Or give '( a = @f_a_1
                    // OR b IS NULL )'. Under And they give 'a = @f_a_1 AND b IS NULL' with no
                    // parentheses.
                    filter = string.Format("( {0} )", filter);
                }
            }

            return filter;
        }
    }

    /// <summary>
    /// FilterIn要素.
    /// </summary>
    public class FilterInClause : List<object>, IFilterClause
    {
        public FilterInClause()
            : base()
        {
            this.ColumnName = string.Empty;
            this.SqlDataParameters = new List<DbParameter>();
            // A new IN clause defaults to IN with an empty column name, and it builds to an empty
            // string until values are added.
            this.InVariant = InTypeItems.In;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public FilterInClause(string columnName) : this()
        {
            this.ColumnName = columnName;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public FilterInClause(string columnName, InTypeItems inVariant) :
            this(columnName)
        {
            this.InVariant = inVariant;
        }

        /// <summary>
        /// カラム名
        /// </summary>
        public string ColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// SQLデータ. 
        /// 暗黙に作られるパラメータを内外につなぐ
        /// </summary>
        public List<DbParameter> SqlDataParameters
        {
            get;
            set;
        }

        public InTypeItems InVariant
        {
            get;
            set;
        }

        public string BuildFilterClause()
        {
            string filter = string.Empty;
            this.SqlDataParameters.Clear();
            if (this.Count > 0)
            {
                List<string> paramNames = new List<string>();
                for (int i = 0; i < this.Count; ++i)
                {
                    object value = this[i];

                    // Each name combines the column, the value's index and a fresh counter value,
                    // so a rebuild gives different names. Example: column 'id' with values 4 and 9
                    // and counters 12 and 13 gives 'id IN ( @fin_id_0_12, @fin_id_1_13 )'.
                    string paramName = String.Format("@fin_{0}_{1}_{2}",
                        this.ColumnName, i, UniqueCounter.GetCoutner());
                    paramNames.Add(paramName);
                    // パラメータリストに追加しておく
                    this.SqlDataParameters.Add(new MySqlParameter(paramName, value));
                }

                filter += this.ColumnName +
                    GetInVariantText(InVariant) +
                    "( " + string.Join(", ", paramNames) + " )";
            }

            return filter;
        }

        /// <summary>
        /// InVariant列挙子をSQLで解釈できる文字列に変換する
        /// </summary>
        public static string GetInVariantText(InTypeItems inType)
        {
            // Any value other than In yields NOT IN. The surrounding spaces matter because the
            // result is concatenated directly between the column name and the list.
            return (inType == InTypeItems.In) ? " IN " : " NOT IN ";
        }
    }
}
