/*
 * A sorting collection with shortcuts that wrap a column name, and optionally a direction, in a
 * MySqlSortingTuple and add it. AddTuple always sorts ascending.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public class MySqlSortingCollection : SqlSortingCollection
    {
        public void AddRule(string columnName, SqlSorting sorting)
        {
            MySqlSortingTuple tuple = new MySqlSortingTuple(columnName, sorting);
            this.Add(tuple);
        }

        public void AddTuple(string columnName)
        {
            MySqlSortingTuple tuple = new MySqlSortingTuple(columnName);
            this.Add(tuple);
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MySqlSortingCollection()
        {

        }
    }
}
