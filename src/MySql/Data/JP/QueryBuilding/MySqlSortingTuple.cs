/*
 * Represents one ORDER BY item. GetSortingClause writes the column name followed by ASC or DESC,
 * for example 'created DESC'. The one-argument constructor defaults to ascending.
 */
namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// Mysql用の並び替え単元子.
    /// </summary>
    public class MySqlSortingTuple : ISortingClause
    {
        /// <summary>
        /// ソート用のString取得処理
        /// </summary>
        public string GetSortingString(SqlSorting sorting)
        {
            // Only Ascending maps to ASC. Every other SqlSorting value produces DESC.
            return (sorting == SqlSorting.Ascending) ? "ASC" : "DESC";
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MySqlSortingTuple(string columnName, SqlSorting sorting)
        {
            this.ColumnName = columnName;
            this.Sorting = sorting;
        }

        public MySqlSortingTuple(string columnName)
            : this(columnName, SqlSorting.Ascending)
        {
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
        /// 並び替え方法
        /// </summary>
        public SqlSorting Sorting
        {
            get;
            set;
        }

        /// <summary>
        /// 並び替え用の操作文字列を構築する
        /// </summary> <returns>構築済み文字列</returns>
        public string GetSortingClause()
        {
            // The column name is inserted as written, so it may carry a table prefix.
            return string.Format("{0} {1}",
                this.ColumnName,
                GetSortingString(this.Sorting));
        }
    }
}
