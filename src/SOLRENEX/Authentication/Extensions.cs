/*
 * Helpers for a by-name null test on MySQL readers and for turning a hash of a string's UTF-8
 * bytes into lowercase hex.
 */
using System.Data.Common;
using MySql.Data.MySqlClient;
using MySql.Data.JP;
using System.Security.Cryptography;

namespace SOLRENEX.Authentication
{
    public static class Extensions
    {
        public static bool IsDBNull(this MySqlDataReader reader, string columnName)
        {
            // An unknown column name throws at GetOrdinal instead of reporting null.
            int ordinal = reader.GetOrdinal(columnName);
            return reader.IsDBNull(ordinal);
        }
    }

    public static class HashAlgorithmExtension
    {
        public static string GetHashSHA256(this HashAlgorithm hashAlgorytm, string value)
        {
            var sb = new System.Text.StringBuilder();
            System.Text.Encoding enc = System.Text.Encoding.UTF8;
            foreach (byte b in hashAlgorytm.ComputeHash(enc.GetBytes(value)))
            {
                // Each byte becomes two lowercase hex digits, so SHA-256's 32 bytes become 64
                // characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
