/*
 * Limit contract with a settable Count and a method that builds clause text.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public interface ILimitClause
    {
        int Count { get; set; }
        string BuildLimitClause();
    }
}
