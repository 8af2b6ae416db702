/*
 * Keeps settings as string pairs in a Dictionary cache that subclasses fill in LoadValues and
 * write out in SaveValues, and offers typed reads that parse the cached text. The key and value
 * column names default to VARIABLE_NAME and VARIABLE_VALUE, and the table name stays empty unless
 * the two-argument constructor sets it. Reads use the dictionary indexer, so a missing key throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP.SettingStorage
{
    public abstract class SqlVarStorage :
        SqlIO,
        IVariableStorage
    {
        protected Dictionary<string, string> Cache;

        public string this[string key]
        {
            get
            {
                return this.Cache[key];
            }
            set
            {
                // Setting through the indexer adds the key if it is missing and overwrites it
                // otherwise, the same as SetValue.
                this.Cache[key] = value;
            }
        }

        public IEnumerable<KeyValuePair<string, string>> Items
        {
            get
            {
                return this.Cache.AsEnumerable();
            }
        }

        public string TableName
        {
            get;
            set;
        }

        public string KeyColumn
        {
            get;
            set;
        }

        public string ValueColumn
        {
            get;
            set;
        }

        public SqlVarStorage()
        {
            this.Cache = new Dictionary<string, string>();
            this.TableName = string.Empty;
            this.KeyColumn = "VARIABLE_NAME";
            this.ValueColumn = "VARIABLE_VALUE";
        }

        public SqlVarStorage(string connectionString, string tableName)
            : this()
        {
            this.ConnectionString = connectionString;
            this.TableName = tableName;
        }

        public bool ContainKey(string key)
        {
            return this.Cache.ContainsKey(key);
        }

        public string GetValue(string key)
        {
            return this.Cache[key];
        }

        public int GetIntValue(string key)
        {
            // The Parse calls use the current culture and throw on text that is empty, malformed
            // or out of range for the type, for example '300' for a byte.
            return int.Parse(this.Cache[key]);
        }

        public double GetDoubleValue(string key)
        {
            return double.Parse(this.Cache[key]);
        }

        public short GetShortValue(string key)
        {
            return short.Parse(this.Cache[key]);
        }

        public byte GetByteValue(string key)
        {
            return byte.Parse(this.Cache[key]);
        }

        public void SetValue(string key, string value)
        {
            this.Cache[key] = value;
        }

        public abstract void LoadValues();
        public abstract void SaveValues();
    }
}
