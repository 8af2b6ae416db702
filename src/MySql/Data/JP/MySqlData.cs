/*
 * Supplies SqlIO with MySQL connections. The base class keeps the connection string and calls
 * BuildConnection when it needs a connection, for example in CheckAvailability, and this override
 * wraps that string in a new, unopened MySqlConnection.
 */
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP
{
    /// <summary>
    /// MySql用の接続を用意する.
    /// </summary>
    public class MySqlData : SqlIO
    {
        /// <summary>
        /// SqlIOを継承したコントロールクラスのコンストラクタ.
        /// </summary>
        /// <param name="connectionString">SQL接続文字列</param>
        public MySqlData(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// 接続構築子のMySql用オーバーライド.
        /// </summary>
        /// <returns>MySql用SQL接続情報</returns>
        public override DbConnection BuildConnection()
        {
            return new MySqlConnection(this.ConnectionString);
        }
    }
}
