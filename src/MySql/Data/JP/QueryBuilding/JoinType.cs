/*
 * Join kinds, with None as a fifth value beside the four join variants.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public enum JoinType
    {
        InnerJoin,
        OuterJoin,
        LeftJoin,
        RightJoin,
        None
    }
}
