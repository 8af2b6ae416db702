/*
 * Contract for any object that yields a sorting clause as text.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public interface ISortingClause
    {
        string GetSortingClause();
    }
}
