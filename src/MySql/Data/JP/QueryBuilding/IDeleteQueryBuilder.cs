/*
 * Delete builder contract adding a table name, a filter and a limit to IQueryBuilder.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public interface IDeleteQueryBuilder : IQueryBuilder
    {
         string TableName { get; set; }
         IFilterClause Filtering { get; set; }
         LimitClause Limit { get; set; }
    }
}
