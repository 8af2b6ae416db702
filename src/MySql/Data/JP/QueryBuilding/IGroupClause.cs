/*
 * Contract for any object that yields a grouping clause as text.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public interface IGroupClause
    {
        string GetGroupClause();
    }
}
