/*
 * Base for records keyed by an integer id, where -1 means the record has not been stored.
 * RecordStored tests exactly that, so any other value, including 0 and other negative numbers,
 * counts as stored.
 */
using MySql.Data.MySqlClient;

namespace MySql.Data.JP
{
    /// <summary>
    /// 一意なレコードを示すスーパクラス.
    /// -1でなければ登録済みと判定される
    /// </summary>
    public class UniqueRecord
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UniqueRecord()
        {
            this.UniqueId = -1;
        }

        public UniqueRecord(int uniqueId)
        {
            this.UniqueId = uniqueId;
        }

        /// <summary>
        /// レコードの一意ID.
        /// </summary>
        public int UniqueId
        {
            get;
            set;
        }

        public bool RecordStored
        {
            get
            {
                return this.UniqueId != -1;
            }
        }
    }
}
