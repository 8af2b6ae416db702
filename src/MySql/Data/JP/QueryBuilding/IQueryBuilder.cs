/*
 * Base builder contract where BuildQuery returns SQL text and QueryParams exposes a DbParameter
 * list.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace MySql.Data.JP.QueryBuilding
{
    public interface IQueryBuilder
    {
        List<DbParameter> QueryParams { get; }
        string BuildQuery();
    }
}
