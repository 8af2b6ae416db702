/*
 * Runs the inherited Query with its Parameters as a non-query statement and returns the
 * affected-row count that the driver reports. The connection is opened and closed within the
 * single call to ExecuteNonQuery.
 */
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP
{
    public class MySqlNonQuery : MySqlCommonQuery
    {
        public MySqlNonQuery()
        {
        }

        public MySqlNonQuery(string connectionString)
            : this()
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// クエリを実行する.
        /// </summary>
        /// <returns>更新された行数</returns>
        public int ExecuteNonQuery()
        {
            int count = -1;
            // SQLConnectionを宣言
            using (MySqlConnection con = new MySqlConnection(ConnectionString))
            {
                // SQLコマンドの作成
                using (MySqlCommand cmd = new MySqlCommand(Query, con))
                {
                    // パラメータがあるなら、それを追加する
                    cmd.Parameters.AddRange(Parameters.ToArray());
                    // SQL接続を開く
                    cmd.Connection.Open();
                    // SQLを実行して更新された行数を受け取る
                    count = cmd.ExecuteNonQuery();
                    // SQL接続を閉じる
                    con.Close();
                }
            }

            return count;
        }

    }
}
