/*
 * Sort direction choice, with Ascending as value 0 and therefore the default.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public enum SqlSorting
    {
        Ascending,
        Descending
    }
}
