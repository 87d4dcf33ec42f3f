/*
 * Lists image file formats, numbered 0 to 4, starting with JPG.
 */
namespace BWireless
{
    public enum VPImageFormat
    {
        JPG = 0,
        PNG = 1,
        GIF = 2,
        BMP = 3,
        TIFF = 4
    }
}
