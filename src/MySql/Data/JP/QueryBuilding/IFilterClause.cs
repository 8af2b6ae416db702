/*
 * Filter contract pairing built clause text with a list of DbParameter objects.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace MySql.Data.JP.QueryBuilding
{
    public interface IFilterClause
    {
        List<DbParameter> SqlDataParameters { get; }
        string BuildFilterClause();
    }
}
