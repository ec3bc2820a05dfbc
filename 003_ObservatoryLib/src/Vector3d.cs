/*
 * A three-double value type with public fields and the same plain arithmetic, exact equality and
 * culture-invariant formatting as the 2D vector. Three unit axes are provided as static fields.
 */
using System;
using System.Globalization;

namespace ObservatoryLib
{
    /// <summary>
    /// A three-component vector of doubles with plain value semantics: 3D data, GL-space points
    /// and camera directions.
    /// </summary>
    public struct Vector3d : IEquatable<Vector3d>
    {
        public double X;
        public double Y;
        public double Z;

        /// <summary>
        /// Unit vectors along each axis. Being struct fields, they are copied wherever they are
        /// used.
        /// </summary>
        public static readonly Vector3d UnitX = new Vector3d(1, 0, 0);
        public static readonly Vector3d UnitY = new Vector3d(0, 1, 0);
        public static readonly Vector3d UnitZ = new Vector3d(0, 0, 1);

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// LengthSquared skips the square root. For (1, 2, 2) it is 9 and Length is 3.
        /// </summary>
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }
        public double LengthSquared { get { return X * X + Y * Y + Z * Z; } }

        /// <summary>
        /// "(x, y, z)" with three decimals, the same in every culture.
        /// </summary>
        public string ToShortString()
        {
            // The format 0.### rounds each component to at most three decimals and drops trailing
            // zeros, so (0.5, 1, 2.0004) prints as "(0.5, 1, 2)".
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.X, -a.Y, -a.Z); }
        public static Vector3d operator *(Vector3d a, double s) { return new Vector3d(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3d operator *(double s, Vector3d a) { return new Vector3d(a.X * s, a.Y * s, a.Z * s); }
        /// <summary>
        /// Each component is divided on its own. A zero divisor gives infinities or NaN under IEEE
        /// rules and does not throw.
        /// </summary>
        public static Vector3d operator /(Vector3d a, double s) { return new Vector3d(a.X / s, a.Y / s, a.Z / s); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.Equals(b); }
        public static bool operator !=(Vector3d a, Vector3d b) { return !a.Equals(b); }

        /// <summary>
        /// Floats are compared exactly, with no tolerance, so values that differ only by rounding
        /// count as different vectors.
        /// </summary>
        public bool Equals(Vector3d other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return obj is Vector3d v && Equals(v); }
        /// <summary>
        /// The hash chains X, Y and Z with a multiply by 397 between each step, so changing the
        /// order of the components usually changes the hash.
        /// </summary>
        public override int GetHashCode() { return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z); }
    }
}
