/*
 * A two-double value type with public, changeable fields. Every operator builds a new vector and
 * leaves its operands as they were. Equality compares the components exactly. The two string forms
 * both use the invariant culture.
 */
using System;
using System.Globalization;

namespace ObservatoryLib
{
    /// <summary>
    /// A two-component vector of doubles with plain value semantics: pixel positions, 2D data and
    /// screen sizes.
    /// </summary>
    public struct Vector2d : IEquatable<Vector2d>
    {
        public double X;
        public double Y;

        public static readonly Vector2d Zero = new Vector2d(0, 0);

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Length is the square root of the same sum that LengthSquared returns. For (3, 4) that
        /// sum is 25, so Length is 5. Comparing LengthSquared values avoids the root.
        /// </summary>
        public double Length { get { return Math.Sqrt(X * X + Y * Y); } }
        public double LengthSquared { get { return X * X + Y * Y; } }

        /// <summary>
        /// "(x, y)" with three decimals, the same in every culture.
        /// </summary>
        public string ToShortString()
        {
            // The format 0.### rounds to at most three decimals and drops trailing zeros, so
            // (1.23456, 2) prints as "(1.235, 2)".
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", X, Y);
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.X + b.X, a.Y + b.Y); }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }
        public static Vector2d operator -(Vector2d a) { return new Vector2d(-a.X, -a.Y); }
        public static Vector2d operator *(Vector2d a, double s) { return new Vector2d(a.X * s, a.Y * s); }
        public static Vector2d operator *(double s, Vector2d a) { return new Vector2d(a.X * s, a.Y * s); }
        /// <summary>
        /// Component-wise product, e.g. scaling a fraction by a size.
        /// </summary>
        public static Vector2d operator *(Vector2d a, Vector2d b) { return new Vector2d(a.X * b.X, a.Y * b.Y); }
        /// <summary>
        /// Dividing by zero follows IEEE doubles and gives infinities or NaN, not an exception.
        /// </summary>
        public static Vector2d operator /(Vector2d a, double s) { return new Vector2d(a.X / s, a.Y / s); }
        public static bool operator ==(Vector2d a, Vector2d b) { return a.Equals(b); }
        public static bool operator !=(Vector2d a, Vector2d b) { return !a.Equals(b); }

        /// <summary>
        /// A component that is NaN never equals anything, so a vector holding NaN is not equal even
        /// to itself.
        /// </summary>
        public bool Equals(Vector2d other) { return X == other.X && Y == other.Y; }
        public override bool Equals(object obj) { return obj is Vector2d v && Equals(v); }
        /// <summary>
        /// X's hash is multiplied by 397 before the xor, so (1, 2) and (2, 1) usually hash
        /// differently.
        /// </summary>
        public override int GetHashCode() { return X.GetHashCode() * 397 ^ Y.GetHashCode(); }
        /// <summary>
        /// Unlike ToShortString, the components print at full default precision.
        /// </summary>
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y); }
    }
}
