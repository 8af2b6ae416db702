using System.Data.Common;

namespace MySql.Data.JP
{
    public interface IDbIO
    {
        /// <summary>
        /// 接続文字列
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// 出力結果のメッセージを取得する
        /// </summary>
        string ResultMessage { get; }

        /// <summary>
        /// 使用可能か確認する
        /// </summary>
        bool CheckAvailability();
        /// <summary>
        /// Creates a new connection from ConnectionString; SqlIO.CheckAvailability opens one such
        /// connection to test the settings.
        /// </summary>
        DbConnection BuildConnection();
    }
}
