using System;

namespace ObservatoryLib
{
    /// <summary>
    /// A four-component vector of doubles: homogeneous coordinates in projection and unprojection.
    /// </summary>
    public struct Vector4d
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public Vector4d(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z + W * W); } }

        public static Vector4d operator /(Vector4d a, double s) { return new Vector4d(a.X / s, a.Y / s, a.Z / s, a.W / s); }
    }
}
