/*
 * Lists the actions a device button can trigger; None means no action.
 */
namespace VideoPaint.Model
{
    /// <summary>
    /// 按键功能
    /// </summary>
    public enum ButtonFunction
    {
        RotateRight,
        ZoomIn,
        ZoomOut,
        None
    }
}
