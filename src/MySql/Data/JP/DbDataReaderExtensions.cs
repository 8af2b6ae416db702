/*
 * Adds name-based overloads of the usual DbDataReader getters. Each one turns the column name into
 * an ordinal with GetOrdinal and passes that ordinal to the reader's own typed getter, so the
 * result, its conversions and its exceptions are those of the underlying reader. Taking a string
 * instead of an int keeps these separate from the reader's instance methods.
 */
using System;
using System.Text;
using System.Data.Common;

namespace MySql.Data.JP
{
    /// <summary>
    /// DbDataReader(型) への拡張メソッド集.
    /// カラム名を指定することで、その値を特定の型で取得する.
    /// </summary>
    public static class DbDataReaderExtensions
    {
        public static string GetString(this DbDataReader reader, string columnName)
        {
            // The name is looked up again on every call, so reading many rows repeats the lookup
            // for each row. An unknown name makes GetOrdinal throw before any value is read.
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetString(ordinal);
        }
        public static float GetFloat(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetFloat(ordinal);
        }
        public static double GetDouble(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetDouble(ordinal);
        }
        public static DateTime GetDateTime(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetDateTime(ordinal);
        }
        public static short GetInt16(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetInt16(ordinal);
        }
        public static int GetInt32(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetInt32(ordinal);
        }
        public static long GetInt64(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetInt64(ordinal);
        }
        public static bool IsDBNull(this DbDataReader reader, string columnName)
        {
            // Call this before a typed getter on columns that may hold NULL, because the typed
            // getters are not meant to read NULL values.
            int ordinal = reader.GetOrdinal(columnName);
            return reader.IsDBNull(ordinal);
        }
        public static bool GetBoolean(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetBoolean(ordinal);
        }
        public static byte GetByte(this DbDataReader reader,
            string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.GetByte(ordinal);
        }
    }
}
