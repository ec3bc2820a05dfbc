namespace ObservatoryLib
{
    /// <summary>
    /// Two integers: a pixel, a glyph cell start or a bin index pair.
    /// </summary>
    public struct IntPair
    {
        public int X;
        public int Y;

        public IntPair(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
