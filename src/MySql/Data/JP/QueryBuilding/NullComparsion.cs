/*
 * Null test choice, with IsNull as value 0 and therefore the default.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public enum NullComparsion
    {
        IsNull,
        IsNotNull
    }
}
