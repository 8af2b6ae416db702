/*
 * Defines the leaf filter conditions that become WHERE fragments. FilterNull produces a test with
 * no parameters, 'column IS NULL' or 'column IS NOT NULL'. FilterItem produces 'column operator
 * @placeholder' and stores the value as a MySqlParameter in SqlDataParameters. Builders and
 * SqlFilterCollection copy that list into the command parameters after calling BuildFilterClause.
 * UniqueCounter is shared by all instances behind a lock and gives each placeholder a fresh
 * number, so two filters on the same column do not share a parameter name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// FilterNull基底クラス
    /// </summary>
    public abstract class FilterBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="columnName">カラム名</param>
        public FilterBase(string columnName)
        {
            this.ColumnName = columnName;
            // Each filter owns its own list. FilterItem refills it on every build, while
            // FilterNull leaves it empty.
            this.SqlDataParameters = new List<DbParameter>();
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
        /// SQL用のフィルタに関するデータ転写エリア.
        /// addRuleを行った時に動的にパラメータが書き込まれる
        /// SqlDBにパラメータを引き渡すために使われる
        /// </summary>
        public List<DbParameter> SqlDataParameters
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// FilterNull派生クラス
    /// </summary>
    public class FilterNull : FilterBase, IFilterClause
    {
        /// <summary>
        /// NULL比較方法
        /// </summary>
        private NullComparsion Comparison;

        /// <summary>
        /// NULL比較子の文字列取得
        /// </summary>
        /// <param name="comparison">比較方法</param>
        /// <returns>比較方法の文字列</returns>
        public static string GetComparsionString(
            NullComparsion comparison)
        {
            switch (comparison)
            {
                case NullComparsion.IsNull:
                    return "IS NULL";

                case NullComparsion.IsNotNull:
                    return "IS NOT NULL";
            }
            return string.Empty;
        }

        // コンストラクタ
        public FilterNull(string columnName, NullComparsion comparison)
            : base(columnName)
        {
            this.Comparison = comparison;
        }

        /// <summary>
        /// Filter構築
        /// </summary>
        public string BuildFilterClause()
        {
            // Example: column 'deleted_at' with IsNotNull gives 'deleted_at IS NOT NULL'. The
            // column name is inserted as written, not as a parameter.
            return string.Format("{0} {1}",
                this.ColumnName, GetComparsionString(this.Comparison));
        }
    }

    /// <summary>
    /// FilterItem派生クラス
    /// </summary>
    public class FilterItem : FilterBase, IFilterClause
    {
        /// <summary>
        /// 比較子の文字列取得
        /// </summary>
        public static string GetComparsionString(Comparsion comparison)
        {
            switch (comparison)
            {
                case Comparsion.Equals:
                    return "=";

                case Comparsion.GreaterOrEquals:
                    return ">=";

                case Comparsion.GreaterThan:
                    return ">";

                case Comparsion.LessOrEquals:
                    return "<=";

                case Comparsion.LessThan:
                    return "<";

                case Comparsion.Like:
                    return "LIKE";

                case Comparsion.NotEquals:
                    return "!=";

                case Comparsion.NotLike:
                    return "NOT LIKE";
            }
            // An enum value outside the listed cases gives an empty operator.
            return string.Empty;
        }

        // コンストラクタ
        public FilterItem(string columnName, Comparsion comparison, object value)
            : base(columnName)
        {
            this.Value = value;
            this.Comparison = comparison;
        }

        /// <summary>
        /// 比較用の値
        /// </summary>
        public object Value
        {
            get;
            set;
        }

        /// <summary>
        /// 比較方法
        /// </summary>
        public Comparsion Comparison
        {
            get;
            set;
        }

        /// <summary>
        /// Filter構築
        /// </summary>
        public string BuildFilterClause()
        {
            // 一意のカウンタを東力する
            int counter = UniqueCounter.GetCoutner();

            // データベースに渡される値を初期化する
            this.SqlDataParameters.Clear();

            // A new counter value is taken on each build, so rebuilding the same filter gives a
            // new name. Example: column 'age', counter 7 and GreaterOrEquals give '@f_age_7' and
            // the clause 'age >= @f_age_7'.
            string paramName = string.Format(
                "@f_{0}_{1}", this.ColumnName, counter);

            string filter = string.Format("{0} {1} {2}",
                this.ColumnName, GetComparsionString(Comparison), paramName);

            // The list was cleared above, so after a build it holds exactly this one parameter,
            // matching the placeholder in the returned text. Callers must read it after this call
            // and before the next build.
            this.SqlDataParameters.Add(new MySqlParameter
                (paramName, this.Value));

            return filter;
        }
    }

    /// <summary>
    /// ユニークなカウンタを供給するクラス.
    /// </summary>
    internal static class UniqueCounter
    {
        private static int Counter;

        public static int GetCoutner()
        {
            // The lock makes the increment, the wrap check and the read one step, so concurrent
            // callers do not receive the same number within one cycle.
            lock (typeof(UniqueCounter))
            {
                ++Counter;
                // On reaching Int32.MaxValue the counter restarts at 0, so the returned sequence
                // is 1, 2, ..., Int32.MaxValue - 1, 0, 1, ... and the increment does not overflow.
                if (Counter == Int32.MaxValue)
                {
                    Counter = 0;
                }
                return Counter;
            }
        }
    }
}
