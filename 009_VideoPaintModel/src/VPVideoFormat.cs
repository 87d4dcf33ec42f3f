/*
 * Video recording formats; WMV is the first member, so it is the default value.
 */
namespace VideoPaint.Model
{
    /// <summary>
    /// 录像视频格式
    /// </summary>
    public enum VPVideoFormat
    {
        WMV,
        MP4,
        AVI,
        FlV,
        H264
    }
}
