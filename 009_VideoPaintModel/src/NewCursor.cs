/*
 * Pairs a stylus point collection with an ink stroke as two public fields.
 */
using System.Windows.Ink;
using System.Windows.Input;

namespace VideoPaint.Model
{
    public struct NewCursor
    {
        public StylusPointCollection spc;
        public Stroke stroke;
    }
}
