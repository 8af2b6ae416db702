/*
 * Runs the inherited Query with its Parameters and returns the single value from the driver's
 * ExecuteScalar. The connection is opened and closed within the one call.
 */
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP
{
    public class MySqlScalarQuery : MySqlCommonQuery
    {
        public MySqlScalarQuery()
        {
        }

        public MySqlScalarQuery(string connectionString)
            : this()
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// ScalarQueryを実行する.
        /// </summary>
        public object ExecuteScalar()
        {
            object resultValue = -1;
            // SQLConnectionを宣言
            using (MySqlConnection conn = new MySqlConnection(this.ConnectionString))
            {
                // SQLコマンドの作成
                using (MySqlCommand cmd = new MySqlCommand(this.Query, conn))
                {
                    // パラメータがあるなら追加する
                    cmd.Parameters.AddRange(this.Parameters.ToArray());
                    // SQL接続を開く
                    cmd.Connection.Open();
                    // SQLを実行してスカラ値を受け取る
                    resultValue = cmd.ExecuteScalar();
                    // SQL接続を閉じる
                    conn.Close();
                }
            }

            return resultValue;
        }
    }
}
