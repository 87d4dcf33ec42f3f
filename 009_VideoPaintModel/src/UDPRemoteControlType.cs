/*
 * Remote commands received over UDP; None comes last, so the default value is Close.
 */
namespace VideoPaint.Model
{
    public enum UDPRemoteControlType
    {
        Close,
        TakePic,
        Freeze,
        TurnLeft,
        TurnRight,
        ImageCompare,
        ZoomIn,
        ZoomOut,
        Mirror,
        None
    }
}
