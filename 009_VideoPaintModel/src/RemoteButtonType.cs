namespace VideoPaint.Model
{
    /// <summary>
    /// 表示存储的盒子连接类型 A，B或者C
    /// </summary>
    public enum RemoteButtonType
    {
        /// <summary>
        /// Btn_A has value zero, so an unset button type reads as Btn_A.
        /// </summary>
        Btn_A,
        Btn_B,
        Btn_C
    }
}
