using System;

namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// Limit句のスーパークラス.
    /// </summary>
    public abstract class LimitClauseBase : ILimitClause
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public LimitClauseBase()
        {
            // Without an explicit count, at most 1000 rows are requested.
            this.Count = 1000;
        }

        /// <summary>
        /// コンストラクタ2.
        /// </summary>
        /// <param name="count">Limit句中の最大取得件数</param>
        public LimitClauseBase(int count)
        {
            this.Count = count;
        }

        /// <summary>
        /// 最大取得件数
        /// </summary>
        public int Count
        {
            get;
            set;
        }

        /// <summary>
        /// Limit句をビルドする.
        /// </summary> <returns>構築済みLimit句</returns>
        public virtual string BuildLimitClause()
        {
            // Yields only the number, e.g. "1000"; the LIMIT keyword is not part of this text.
            return String.Format("{0}", Count);
        }
    }

    /// <summary>
    /// 通常Limit句.
    /// </summary>
    public class LimitClause : LimitClauseBase
    {
        /// <summary>
        /// デフォルトコンストラクタ.
        /// </summary>
        public LimitClause()
        {
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary> <param name="count">最大取得件数</param>
        public LimitClause(int count) : base(count)
        {
        }
    }

    /// <summary>
    /// Select文用Limit句.
    /// </summary>
    public class SelectLimitClause : LimitClauseBase
    {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public SelectLimitClause()
        {
            Offset = 0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectLimitClause(int count)
            : base(count)
        {
            Offset = 0;
        }

        /// <summary>
        /// Offset is the number of rows skipped before the first one returned.
        /// </summary>
        public SelectLimitClause(int count, int offset)
            : base(count)
        {
            Offset = offset;
        }

        /// <summary>
        /// オフセット値.
        /// </summary>
        public int Offset
        {
            get;
            set;
        }

        /// <summary>
        /// Limit句を生成する.
        /// </summary>
        /// <returns>構築済みのLimit句文</returns>
        public override String BuildLimitClause()
        {
            // Uses the "offset, count" form, so offset comes first: Offset 20 and Count 10 give
            // "20, 10", meaning rows 21 to 30.
            return string.Format("{0}, {1}", Offset, Count);
        }
    }
}
