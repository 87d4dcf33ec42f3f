/*
 * Declares three enums: control commands ending in None, power-line frequency choices (off, 50 Hz,
 * 60 Hz), and remote button kinds. Each enum numbers its members from zero in declaration order.
 */
using System.Net.Sockets;

using Microsoft.Win32;
using System.Security.Principal;

using Cjwdev.WindowsApi;

namespace OneKeyStartServer
{
    /// <summary>
    /// 以消息方式控制
    /// </summary>
    public enum SerialControlCMD
    {
        DeviceOpen,
        DeviceClose,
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
    public enum PowerFrequence
    {
        OFF,
        _50HZ,
        _60HZ
    }

    public enum RemoteButtonType
    {
        Btn_Snap,
        Zoom_Out,
        Zoom_In,
        Rotate_Left,
        Rotate_Right
    }
}
