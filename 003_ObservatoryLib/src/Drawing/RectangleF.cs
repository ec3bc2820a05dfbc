/*
 * A rectangle value whose Right and Bottom are worked out from its position plus its size, with an
 * implicit widening from Rectangle and field-by-field equality.
 */
namespace ObservatoryLib.Drawing
{
    /// <summary>
    /// A rectangle in float coordinates: X and Y are the left and top edges.
    /// </summary>
    public struct RectangleF
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left { get { return X; } }
        public float Top { get { return Y; } }
        /// <summary>
        /// Right is X plus Width, so X = 10 and Width = 5 give Right = 15. A negative Width puts
        /// Right to the left of X.
        /// </summary>
        public float Right { get { return X + Width; } }
        public float Bottom { get { return Y + Height; } }

        public static implicit operator RectangleF(Rectangle r) { return new RectangleF(r.X, r.Y, r.Width, r.Height); }

        /// <summary>
        /// Floats are compared exactly, so two rectangles that differ only by rounding are unequal.
        /// </summary>
        public static bool operator ==(RectangleF a, RectangleF b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(RectangleF a, RectangleF b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is RectangleF r && this == r; }
        /// <summary>
        /// Each field's hash gets its own multiplier, so a rectangle with Width and Height swapped
        /// usually hashes differently.
        /// </summary>
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Width.GetHashCode() * 97 ^ Height.GetHashCode() * 193; }
    }
}
