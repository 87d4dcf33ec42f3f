/*
 * Gives each camera control, from pan and tilt through zoom to focus, a byte-sized code from 0 to
 * 6.
 */
namespace BWireless
{
    public enum CameraProperty : byte
    {
        CameraProp_Pan = 0x00,
        CameraProp_Tilt = 0x01,
        CameraProp_Roll = 0x02,
        CameraProp_Zoom = 0x03,
        CameraProp_Exposure = 0x04,
        CameraProp_Iris = 0x05,
        CameraProp_Focus = 0x06
    }
}
