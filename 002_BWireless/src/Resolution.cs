/*
 * Stores a Width and Height, both 0 at first, and reports whether they form a usable size.
 */
namespace BWireless
{
    public class Resolution
    {
        private int _Width;
        private int _Height;
        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        public int Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        public bool IsAvailable
        {
            get
            {
                // Zero or one negative dimension makes the product zero or negative, e.g. 1920 by
                // 0, so the size counts as unavailable.
                if (Width*Height <= 0) { return false; }
                return true;
            }
        }

        public Resolution()
        {
            Width = 0;
            Height = 0;
        }
    }
}
