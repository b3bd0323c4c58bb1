namespace ElneRa.Shared
{
    /// <summary>
    /// KDS 訂單項目狀態
    /// </summary>
    public enum KitchenItemStatus
    {
        /// <summary>
        /// 有效項目
        /// </summary>
        Active = 0,

        /// <summary>
        /// 已作廢
        /// </summary>
        Voided = 1,

        /// <summary>
        /// 已被替換
        /// </summary>
        Replaced = 2,

        /// <summary>
        /// 已延後
        /// </summary>
        Delayed = 3
    }
}
