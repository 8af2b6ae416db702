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
            int ordinal = reader.GetOrdinal(columnName);
            string value = reader.GetString(ordinal);
            return value;
        }
        public static float GetFloat(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            float value = reader.GetFloat(ordinal);
            return value;
        }
        public static double GetDouble(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            double value = reader.GetDouble(ordinal);
            return value;
        }
        public static DateTime GetDateTime(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            DateTime value = reader.GetDateTime(ordinal);
            return value;
        }
        public static short GetInt16(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            short value = reader.GetInt16(ordinal);
            return value;
        }
        public static int GetInt32(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            int value = reader.GetInt32(ordinal);
            return value;
        }
        public static long GetInt64(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            long value = reader.GetInt64(ordinal);
            return value;
        }
        public static bool IsDBNull(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            bool value = reader.IsDBNull(ordinal);
            return value;
        }
        public static bool GetBoolean(this DbDataReader reader, string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            bool value = reader.GetBoolean(ordinal);
            return value;
        }
        public static byte GetByte(this DbDataReader reader,
            string columnName)
        {
            int ordinal = reader.GetOrdinal(columnName);
            byte value = reader.GetByte(ordinal);
            return value;
        }
    }
}
