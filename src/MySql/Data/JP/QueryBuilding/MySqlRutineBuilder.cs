/*
 * Builds a MySQL 'CALL name(@p_0, @p_1, ...)' statement. Each AddParam call records a placeholder
 * named after the current parameter count and adds the value as a MySqlParameter. BuildQuery then
 * joins the recorded names in order.
 */
using System;
using System.Data.Common;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// MySql用ストアドプロシージャ構築子.
    /// </summary>
    public class MySqlRutineBuilder : RutineBuilder
    {
        public MySqlRutineBuilder(string rutineName)
            : base(rutineName)
        {
        }

        /// <summary>
        /// ストアドプロシージャ文字列を構築する
        /// </summary><returns>SQL文</returns>
        public override string BuildQuery()
        {
            return string.Format("CALL {0}({1})",
                this.RutineName,
                GetParamPart());
        }

        public override void AddParam(object value)
        {
            // Example: the third value added gets '@p_2'. With no values, BuildQuery gives 'CALL
            // name()'.
            string paramName = String.Format("@p_{0}", this.QueryParams.Count);
            ParamNames.Add(paramName);
            DbParameter parameter = new MySqlParameter(paramName, value);
            this.QueryParams.Add(parameter);
        }

        private string GetParamPart()
        {
            return string.Join(", ", ParamNames);
        }
    }
}
