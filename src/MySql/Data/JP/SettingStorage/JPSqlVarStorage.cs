/*
 * Combines the variable store with the IParseReader contract so that a store can be handed
 * straight to a reader query. It exposes the SelectQuery that a subclass sets, which is empty by
 * default, and leaves ParseReader abstract.
 */
using System.Data.Common;

namespace MySql.Data.JP.SettingStorage
{
    public abstract class JPSqlVarStorage :
        SqlVarStorage, IParseReader
    {
        public string SelectQuery
        {
            get;
            protected set;
        }

        public JPSqlVarStorage()
        {
            Initialize();
        }

        public JPSqlVarStorage(
            string connectionString,
            string tableName)
            : base(connectionString, tableName)
        {
            Initialize();
        }

        private void Initialize()
        {
            this.SelectQuery = string.Empty;
        }

        public abstract void ParseReader(DbDataReader reader);
    }
}
