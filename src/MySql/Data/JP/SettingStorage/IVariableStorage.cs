/*
 * String-keyed settings contract in which the indexer and GetValue/SetValue handle string values,
 * Items enumerates key-value pairs, and the typed getters return int, double, short or byte for a
 * key.
 */
using System.Collections.Generic;

namespace MySql.Data.JP.SettingStorage
{
    public interface IVariableStorage
    {
        string this[string key] {get; set;}
        IEnumerable<KeyValuePair<string, string>> Items { get ; }
        void LoadValues();
        void SaveValues();
        bool ContainKey(string key);
        string GetValue(string key);
        void SetValue(string key, string value);
        int GetIntValue(string key);
        double GetDoubleValue(string key);
        short GetShortValue(string key);
        byte GetByteValue(string key);
    }
}
