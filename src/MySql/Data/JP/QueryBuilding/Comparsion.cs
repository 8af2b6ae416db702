namespace MySql.Data.JP.QueryBuilding
{
    /// <summary>
    /// フィルタリング比較演算子
    /// </summary>
    public enum Comparsion
    {
        /// <summary>
        /// 等値
        /// </summary>
        Equals,
        /// <summary>
        /// 不等値
        /// </summary>
        NotEquals,
        /// <summary>
        /// 文字列を含む
        /// </summary>
        Like,
        /// <summary>
        /// 文字列を含まない
        /// </summary>
        NotLike,
        /// <summary>
        /// より大きい;＞
        /// </summary>
        GreaterThan,
        /// <summary>
        /// 以上
        /// </summary>
        GreaterOrEquals,
        /// <summary>
        /// より小さい;＜
        /// </summary>
        LessThan,
        /// <summary>
        /// 以下
        /// </summary>
        LessOrEquals
    }
}
