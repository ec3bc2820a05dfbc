using System;

namespace ObservatoryLib
{
    /// <summary>
    /// A 3x3 matrix of doubles, kept as three columns. As a camera orientation the columns are the
    /// camera's right, up and view-direction vectors. Vectors multiply from the right (M * v), and
    /// the nine-value constructors take the entries row by row.
    /// </summary>
    public class Matrix3
    {
        double _M11, _M12, _M13;
        double _M21, _M22, _M23;
        double _M31, _M32, _M33;

        /// <summary>
        /// The nine entries row by row, as AllValues gives them.
        /// </summary>
        public Matrix3(double[] values)
            : this(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8])
        {
        }

        public Matrix3(Vector3d column1, Vector3d column2, Vector3d column3)
            : this(column1.X, column2.X, column3.X,
                   column1.Y, column2.Y, column3.Y,
                   column1.Z, column2.Z, column3.Z)
        {
        }

        public Matrix3(double m11, double m12, double m13,
                       double m21, double m22, double m23,
                       double m31, double m32, double m33)
        {
            _M11 = m11; _M12 = m12; _M13 = m13;
            _M21 = m21; _M22 = m22; _M23 = m23;
            _M31 = m31; _M32 = m32; _M33 = m33;
        }

        public static Matrix3 Identity()
        {
            return new Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 1);
        }

        /// <summary>
        /// Right-handed rotation by angle (radians) about axis (Rodrigues' formula); the axis need
        /// not be of unit length.
        /// </summary>
        public static Matrix3 RotationAboutAxis(Vector3d axis, double angle)
        {
            var a = VectorExtensions.Unitize(axis);
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            return new Matrix3(
                t * a.X * a.X + c, t * a.X * a.Y - s * a.Z, t * a.X * a.Z + s * a.Y,
                t * a.X * a.Y + s * a.Z, t * a.Y * a.Y + c, t * a.Y * a.Z - s * a.X,
                t * a.X * a.Z - s * a.Y, t * a.Y * a.Z + s * a.X, t * a.Z * a.Z + c);
        }

        public static Matrix3 RotateX(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix3(1, 0, 0, 0, c, -s, 0, s, c);
        }

        public static Matrix3 RotateY(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix3(c, 0, s, 0, 1, 0, -s, 0, c);
        }

        public static Matrix3 RotateZ(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix3(c, -s, 0, s, c, 0, 0, 0, 1);
        }

        public Vector3d Column1 { get { return new Vector3d(_M11, _M21, _M31); } }
        public Vector3d Column2 { get { return new Vector3d(_M12, _M22, _M32); } }
        public Vector3d Column3 { get { return new Vector3d(_M13, _M23, _M33); } }

        /// <summary>
        /// The nine entries row by row; the double[] constructor reads them back.
        /// </summary>
        public double[] AllValues()
        {
            return new double[] { _M11, _M12, _M13, _M21, _M22, _M23, _M31, _M32, _M33 };
        }

        public Matrix3 Copy()
        {
            return new Matrix3(AllValues());
        }

        public static Matrix3 operator *(Matrix3 a, Matrix3 b)
        {
            return new Matrix3(a * b.Column1, a * b.Column2, a * b.Column3);
        }

        public static Vector3d operator *(Matrix3 a, Vector3d v)
        {
            return new Vector3d(
                a._M11 * v.X + a._M12 * v.Y + a._M13 * v.Z,
                a._M21 * v.X + a._M22 * v.Y + a._M23 * v.Z,
                a._M31 * v.X + a._M32 * v.Y + a._M33 * v.Z);
        }
    }
}
