using System.Data.Common;

namespace MySql.Data.JP
{
    /// <summary>
    /// 読み出したデータの処理法を示すインターフェイス
    /// </summary>
    public interface IParseReader
    {
        /// <summary>
        /// データを読み出す
        /// </summary>
        void ParseReader(DbDataReader reader);

        /// <summary>
        /// SQL text that SqlIO.FillData hands to the select builder as its base query.
        /// </summary>
        string SelectQuery { get; }
    }
}
