/*
 * Startup image display styles; None is first, so it is the default value.
 */
namespace VideoPaint.Model
{
    /// <summary>
    /// 启动图片类型
    /// </summary>
    public enum StartImageStyle
    {
        None,
        CustomRotate,
        FitScreen,
        Origin
    }
}
