/*
 * Base for builders of stored routine calls. It keeps the routine name and an ordered list of
 * placeholder names, which a subclass fills in AddParam and uses in BuildQuery.
 */
using System.Collections.Generic;

namespace MySql.Data.JP.QueryBuilding
{
    public abstract class RutineBuilder : QueryBuilder, IRutineBuilder
    {
        /// <summary>
        /// ルーチン名
        /// </summary>
        public string RutineName
        {
            get;
            set;
        }

        protected List<string> ParamNames;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="rutineName">ルーチン名</param>
        public RutineBuilder(string rutineName)
        {
            this.RutineName = rutineName;
            this.ParamNames = new List<string>();
        }

        public abstract void AddParam(object value);
    }
}
