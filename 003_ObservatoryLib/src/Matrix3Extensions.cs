/*
 * Composes 3x3 rotation matrices by building a rotation with Matrix3's static factories and
 * left-multiplying it onto the given matrix. Because Matrix3 acts on column vectors (Matrix3 *
 * vector in VectorExtensions), the new rotation takes effect after the transform already held in
 * self. Signed axes are first turned into a rotation about the matching positive axis by
 * RotationAboutSignedAxis.
 */
using System;

namespace ObservatoryLib
{
    public static class Matrix3Extensions
    {
        /// <summary>Applies a rotation about an axis.</summary>
        public static Matrix3 RotateAboutAxis(this Matrix3 self, Vector3d axis, double angle)
        {
            // The order matters: self * rotation would apply the rotation before self instead.
            return Matrix3.RotationAboutAxis(axis, angle) * self;
        }

        /// <summary>Builds a rotation about the x-axis.</summary>
        public static Matrix3 RotateX(this Matrix3 self, double angle)
        {
            return Matrix3.RotateX(angle) * self;
        }

        /// <summary>Builds a rotation about the y-axis.</summary>
        public static Matrix3 RotateY(this Matrix3 self, double angle)
        {
            return Matrix3.RotateY(angle) * self;
        }

        /// <summary>Builds a rotation about the z-axis.</summary>
        public static Matrix3 RotateZ(this Matrix3 self, double angle)
        {
            return Matrix3.RotateZ(angle) * self;
        }

        public static Matrix3 RotateAboutSignedAxis(this Matrix3 self, SignedAxis axis, double angle)
        {
            return RotationAboutSignedAxis(axis, angle) * self;
        }

        /// <summary>
        /// A rotation by angle about a negative axis equals a rotation by -angle about the positive
        /// axis, so Yn with 0.5 gives RotateY(-0.5).
        /// </summary>
        public static Matrix3 RotationAboutSignedAxis(SignedAxis axis, double angle)
        {
            switch (axis)
            {
                case SignedAxis.Xp:
                    return Matrix3.RotateX(angle);
                case SignedAxis.Xn:
                    return Matrix3.RotateX(-angle);
                case SignedAxis.Yp:
                    return Matrix3.RotateY(angle);
                case SignedAxis.Yn:
                    return Matrix3.RotateY(-angle);
                case SignedAxis.Zp:
                    return Matrix3.RotateZ(angle);
                case SignedAxis.Zn:
                    return Matrix3.RotateZ(-angle);
                // Any other SignedAxis value throws rather than falling back to an identity
                // matrix.
                default:
                    throw new ArgumentException("That signed axis is not valid here...");

            }
        }
    }
}
