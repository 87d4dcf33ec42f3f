/*
 * Holds a height and a width as doubles; both are zero by default.
 */
namespace VideoPaint.Model
{
    public struct Size
    {
        public double Height;
        public double Width;
    }
}
