namespace ObservatoryLib.Drawing
{
    /// <summary>
    /// A position in whole pixels.
    /// </summary>
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
