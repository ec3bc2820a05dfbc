using System;

namespace ObservatoryLib
{
    /// <summary>
    /// A 4x4 matrix of doubles in OpenTK's layout: vectors multiply from the left (v * M), the
    /// translation sits in the fourth row, and M11..M44 read row by row give the column-major
    /// array GL expects.
    /// </summary>
    public struct Matrix4d
    {
        public double M11, M12, M13, M14;
        public double M21, M22, M23, M24;
        public double M31, M32, M33, M34;
        public double M41, M42, M43, M44;

        public Matrix4d(double m11, double m12, double m13, double m14,
                        double m21, double m22, double m23, double m24,
                        double m31, double m32, double m33, double m34,
                        double m41, double m42, double m43, double m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        /// <summary>
        /// Orthographic projection of a width x height box centred on the view axis, clipped to
        /// [zNear, zFar] in front of the eye.
        /// </summary>
        public static Matrix4d CreateOrthographic(double width, double height, double zNear, double zFar)
        {
            double invFN = 1.0 / (zFar - zNear);
            return new Matrix4d(
                2.0 / width, 0, 0, 0,
                0, 2.0 / height, 0, 0,
                0, 0, -2.0 * invFN, 0,
                0, 0, -(zFar + zNear) * invFN, 1);
        }

        /// <summary>
        /// Perspective projection with vertical field of view fovy (radians) and aspect ratio
        /// width / height, as gluPerspective builds it.
        /// </summary>
        public static Matrix4d CreatePerspectiveFieldOfView(double fovy, double aspect, double zNear, double zFar)
        {
            double yMax = zNear * Math.Tan(0.5 * fovy);
            double xMax = yMax * aspect;
            return new Matrix4d(
                zNear / xMax, 0, 0, 0,
                0, zNear / yMax, 0, 0,
                0, 0, -(zFar + zNear) / (zFar - zNear), -1,
                0, 0, -2.0 * zFar * zNear / (zFar - zNear), 0);
        }

        /// <summary>
        /// View matrix of an eye at (eyeX, eyeY, eyeZ) looking at the target with the given up
        /// direction, as gluLookAt builds it.
        /// </summary>
        public static Matrix4d LookAt(double eyeX, double eyeY, double eyeZ,
                                      double targetX, double targetY, double targetZ,
                                      double upX, double upY, double upZ)
        {
            var eye = new Vector3d(eyeX, eyeY, eyeZ);
            var z = VectorExtensions.Unitize(eye - new Vector3d(targetX, targetY, targetZ));
            var x = VectorExtensions.Unitize(VectorExtensions.Cross(new Vector3d(upX, upY, upZ), z));
            var y = VectorExtensions.Unitize(VectorExtensions.Cross(z, x));
            return new Matrix4d(
                x.X, y.X, z.X, 0,
                x.Y, y.Y, z.Y, 0,
                x.Z, y.Z, z.Z, 0,
                -VectorExtensions.Dot(x, eye), -VectorExtensions.Dot(y, eye), -VectorExtensions.Dot(z, eye), 1);
        }
    }
}
