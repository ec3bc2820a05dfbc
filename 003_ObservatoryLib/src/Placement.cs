namespace ObservatoryLib
{
    /// <summary>
    /// Where a child sits in a ScreenStage. The anchor point is fraction × the stage's size plus
    /// pixelOffset, from the stage's upper left (Y grows downward). The alignments pick which edge
    /// or the centre of the child sits on the anchor: Low is the left or top edge, High the right
    /// or bottom edge, Center (and Stretch) the middle. The child is given its content size, grown
    /// on each axis to expandTo × the stage's size when that is larger.
    /// </summary>
    public class Placement
    {
        internal readonly Vector2d Fraction;
        internal readonly Vector2d ExpandTo;
        private readonly Vector2d _PixelOffset;
        internal readonly AlignmentType AlignH;
        internal readonly AlignmentType AlignV;

        public Placement(Vector2d fraction, Vector2d expandTo, Vector2d pixelOffset, AlignmentType x, AlignmentType y)
        {
            Fraction = fraction;
            ExpandTo = expandTo;
            _PixelOffset = pixelOffset;
            AlignH = x;
            AlignV = y;
        }

        public Vector2d PixelOffset => _PixelOffset;

        /// <summary>
        /// The child's box in a stage laid out at stageLocation with stageSize.
        /// </summary>
        internal void Resolve(Vector2d stageLocation, Vector2d stageSize, Vector2d contentSize, out Vector2d location, out Vector2d size)
        {
            size = contentSize.ComponentWiseMax(ExpandTo * stageSize);
            var anchor = stageLocation + Fraction * stageSize + _PixelOffset;
            location = new Vector2d(anchor.X - Shift(AlignH, size.X), anchor.Y - Shift(AlignV, size.Y));
        }

        private static double Shift(AlignmentType alignment, double length)
        {
            switch (alignment)
            {
                case AlignmentType.High: return length;
                case AlignmentType.Center:
                case AlignmentType.Stretch: return length / 2;
                default: return 0;
            }
        }

        /// <summary>
        /// At a pixel position from the stage's upper left.
        /// </summary>
        public static Placement Literal(Vector2d pixelLocation, AlignmentType x = AlignmentType.Low, AlignmentType y = AlignmentType.Low)
        {
            return new Placement(new Vector2d(0, 0), new Vector2d(0, 0), pixelLocation, x, y);
        }

        /// <summary>
        /// At a fraction of the stage's size, grown to expandTo of it.
        /// </summary>
        public static Placement Fractional(Vector2d fraction, Vector2d expandTo, AlignmentType x = AlignmentType.Low, AlignmentType y = AlignmentType.Low)
        {
            return new Placement(fraction, expandTo, new Vector2d(0, 0), x, y);
        }

        /// <summary>
        /// Far outside any window, for children that must be in the tree but not seen.
        /// </summary>
        public static Placement OffScreen()
        {
            return Literal(new Vector2d(-10000, -10000));
        }

        /// <summary>
        /// Centred horizontally, bottom edge margin (a fraction of the height) above the bottom.
        /// </summary>
        public static Placement BottomCenter(double margin)
        {
            return Fractional(new Vector2d(0.5, 1 - margin), new Vector2d(0, 0), AlignmentType.Center, AlignmentType.High);
        }

        /// <summary>
        /// Centred horizontally, top edge margin (a fraction of the height) below the top.
        /// </summary>
        public static Placement TopCenter(double margin)
        {
            return Fractional(new Vector2d(0.5, margin), new Vector2d(0, 0), AlignmentType.Center, AlignmentType.Low);
        }

        /// <summary>
        /// Centred vertically, right edge margin (a fraction of the width) left of the right side.
        /// </summary>
        public static Placement RightMiddle(double margin)
        {
            return Fractional(new Vector2d(1 - margin, 0.5), new Vector2d(0, 0), AlignmentType.High, AlignmentType.Center);
        }

        /// <summary>
        /// Lower left corner inset by fractions of the width and height.
        /// </summary>
        public static Placement LowerLeft(double marginX, double marginY)
        {
            return Fractional(new Vector2d(marginX, 1 - marginY), new Vector2d(0, 0), AlignmentType.Low, AlignmentType.High);
        }

        /// <summary>
        /// Upper right corner inset by fractions of the width and height.
        /// </summary>
        public static Placement UpperRight(double marginX, double marginY)
        {
            return Fractional(new Vector2d(1 - marginX, marginY), new Vector2d(0, 0), AlignmentType.High, AlignmentType.Low);
        }
    }
}
