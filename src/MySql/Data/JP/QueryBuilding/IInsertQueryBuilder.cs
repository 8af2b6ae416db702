/*
 * Insert builder contract that adds only a settable table name to IQueryBuilder.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public interface IInsertQueryBuilder : IQueryBuilder
    {
        string TableName { get; set; }
    }
}
