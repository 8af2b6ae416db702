/*
 * Runs the inherited Query as a reader and passes the open reader to an IParseReader, which does
 * all the row handling. Nothing is returned, so results reach the caller only through what the
 * parser stores.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.JP
{
    public class MySqlReaderQuery : MySqlCommonQuery
    {
        public MySqlReaderQuery()
        {
        }

        public MySqlReaderQuery(string connectionString)
            : this()
        {
            this.ConnectionString = connectionString;
        }



        public void ExecuteReader(IParseReader parser)
        {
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
                    // SQLを実行してDataReaderを受け取る
                    MySqlDataReader reader = cmd.ExecuteReader();
                    // データを処理する
                    parser.ParseReader(reader);
                    // SQL接続を閉じる
                    con.Close();
                }
            }
        }
    }
}
