/*
 * Select builder contract that combines a BaseQuery with separately settable filter, sorting,
 * grouping and limit parts on top of IQueryBuilder.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public interface ISelectQueryBuilder : IQueryBuilder
    {
        string BaseQuery { get; set; }
        IFilterClause Filtering { get; set; }
        ISortingClause Sorting { get; set; }
        IGroupClause GroupBy { get; set; }
        SelectLimitClause Limit { get; set; }
    }
}
