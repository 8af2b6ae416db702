/*
 * Choice between And and Or, with And as value 0 and therefore the default.
 */
namespace MySql.Data.JP.QueryBuilding
{
    public enum LogicOperator
    {
        And,
        Or
    }
}
