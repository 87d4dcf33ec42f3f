/*
 * Supported image formats; JPG is the first member, so it is the default value.
 */
namespace VideoPaint.Model
{
    /// <summary>
    /// 图片类型
    /// </summary>
    public enum VPImageFormat
    {
        JPG,
        PNG,
        GIF,
        BMP,
        TIFF
    }
}
