/*
 * Two-value enum choosing between an In and a NotIn membership test.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public enum InTypeItems
    {
        In,
        NotIn
    }
}
