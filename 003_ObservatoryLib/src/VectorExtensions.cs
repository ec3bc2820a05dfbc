using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;

namespace ObservatoryLib
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Converts a double precision 4x4 matrix to a single precision one.
        /// </summary>
        /// <param name="m"></param>
        public static Matrix4 ToMatrix4(this Matrix4d m)
        {
            return new Matrix4((float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14,
                               (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
                               (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34,
                               (float)m.M41, (float)m.M42, (float)m.M43, (float)m.M44);
        }
        public static Vector2 ToVector2(this Vector2d v)
        {
            return new Vector2((float)v.X, (float)v.Y);
        }
        public static Vector3 ToVector3(this Vector3d v)
        {
            return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
        }
        /// <summary>Attempts to normalize the vector.</summary>
        public static Vector2d Unitize(this Vector2d v)
        {
            // Repeats the division up to three times because one pass can leave the length
            // slightly off 1 through rounding; a zero or non-finite length, as judged by IsOK,
            // leaves the vector unchanged.
            for (int i = 0; i < 3; i++)
            {
                if (v.Length != 1 && ObsMath.IsOK(v.Length))
                {
                    v /= v.Length;
                }
            }
            return v;
        }
        public static Vector3d Unitize(this Vector3d v)
        {
            // Up to three passes, each only while the length still differs from 1; a zero-length
            // vector is returned as is.
            for (int i = 0; i < 3; i++)
            {
                if (v.Length != 1 && ObsMath.IsOK(v.Length))
                {
                    v /= v.Length;
                }
            }
            return v;
        }

        /// <summary>Attempts to normalize the vector.</summary>
        public static Vector4d Unitize(this Vector4d v)
        {
            // Same repeated normalisation as the 2D and 3D versions.
            for (int i = 0; i < 3; i++)
            {
                if (v.Length != 1 && ObsMath.IsOK(v.Length))
                {
                    v /= v.Length;
                }
            }
            return v;
        }

        /// <summary>Vector dot product: Acts upon 2D vectors.</summary>
        public static double Dot(this Vector2d u, Vector2d v)
        {
            return u.X * v.X + u.Y * v.Y;
        }

        /// <summary>Vector dot product: Acts upon 3D vectors.</summary>
        public static double Dot(this Vector3d u, Vector3d v)
        {
            return u.X * v.X + u.Y * v.Y + u.Z * v.Z;
        }

        /// <summary>Vector dot product: Acts upon 4D vectors.</summary>
        public static double Dot(this Vector4d u, Vector4d v)
        {
            return u.X * v.X + u.Y * v.Y + u.Z * v.Z + u.W * v.W;
        }

        /// <summary>Vector multiplication. Components: w_i = u_i * v_i </summary>
        public static Vector2d ComponentWiseMultiply(this Vector2d u, Vector2d v)
        {
            return new Vector2d(u.X * v.X, u.Y * v.Y);
        }

        /// <summary>Vector multiplication. Components: w_i = u_i * v_i </summary>
        public static Vector3d ComponentWiseMultiply(this Vector3d u, Vector3d v)
        {
            return new Vector3d(u.X * v.X, u.Y * v.Y, u.Z * v.Z);
        }

        /// <summary>Vector division. Components: w_i = u_i / v_i </summary>
        public static Vector2d ComponentWiseDivide(this Vector2d u, Vector2d v)
        {
            // Components of v that are zero give infinity or NaN rather than throwing.
            return new Vector2d(u.X / v.X, u.Y / v.Y);
        }

        /// <summary>Vector division. Components: w_i = u_i / v_i </summary>
        public static Vector3d ComponentWiseDivide(this Vector3d u, Vector3d v)
        {
            return new Vector3d(u.X / v.X, u.Y / v.Y, u.Z / v.Z);
        }

        /// <summary>
        /// Component-wise minimum.
        /// </summary>
        /// <param name="a">The first vector.</param>
        /// <param name="b">The second vector.</param>
        /// <returns>The component-wise minimum.</returns>
        public static Vector2d ComponentWiseMin(this Vector2d a, Vector2d b)
        {
            return new Vector2d(Math.Min(a.X, b.X),
                                Math.Min(a.Y, b.Y));
        }

        /// <summary>
        /// Component-wise maximum.
        /// </summary>
        /// <param name="a">The first vector.</param>
        /// <param name="b">The second vector.</param>
        /// <returns>The component-wise maximum.</returns>
        public static Vector2d ComponentWiseMax(this Vector2d a, Vector2d b)
        {
            return new Vector2d(Math.Max(a.X, b.X),
                                Math.Max(a.Y, b.Y));
        }

        /// <summary>
        /// Component-wise minimum.
        /// </summary>
        /// <param name="a">The first vector.</param>
        /// <param name="b">The second vector.</param>
        /// <returns>The component-wise minimum.</returns>
        public static Vector3d ComponentWiseMin(this Vector3d a, Vector3d b)
        {
            return new Vector3d(Math.Min(a.X, b.X),
                                Math.Min(a.Y, b.Y),
                                Math.Min(a.Z, b.Z));
        }


        /// <summary>
        /// Component-wise maximum.
        /// </summary>
        /// <param name="a">The first vector.</param>
        /// <param name="b">The second vector.</param>
        /// <returns>The component-wise maximum.</returns>
        public static Vector3d ComponentWiseMax(this Vector3d a, Vector3d b)
        {
            return new Vector3d(Math.Max(a.X, b.X),
                                Math.Max(a.Y, b.Y),
                                Math.Max(a.Z, b.Z));
        }

        /// <summary>Finds the angle between two vectors.</summary>
        public static double AngleBetween(this Vector2d u, Vector2d v)
        {
            // A zero vector stays zero after Unitize, so the dot is 0 and the result is pi/2
            // rather than an error.
            double cosAngle = Dot(Unitize(u), Unitize(v));
            /* Clamp between [-1, 1] */
            if (cosAngle > 1) cosAngle = 1;
            else if (cosAngle < -1) cosAngle = -1;

            return Math.Acos(cosAngle);
        }

        /// <summary>Finds the angle between two vectors.</summary>
        public static double AngleBetween(this Vector3d u, Vector3d v)
        {
            double cosAngle = Dot(Unitize(u), Unitize(v));
            /* Clamp between [-1, 1] */
            if (cosAngle > 1) cosAngle = 1;
            else if (cosAngle < -1) cosAngle = -1;

            return Math.Acos(cosAngle);
        }

        /// <summary>Finds the angle between two vectors.</summary>
        public static double AngleBetween(this Vector4d u, Vector4d v)
        {
            double cosAngle = Dot(Unitize(u), Unitize(v));

            /* Clamp between [-1, 1] */
            if (cosAngle > 1) cosAngle = 1;
            else if (cosAngle < -1) cosAngle = -1;

            return Math.Acos(cosAngle);
        }


        /*** Component conversions ***/
        public static double[] Components(this Vector2d v)
        {
            return new double[] { v.X, v.Y };
        }
        public static double[] Components(this Vector3d v)
        {
            return new double[] { v.X, v.Y, v.Z };
        }
        public static float[] Components(this Vector4 v)
        {
            return new float[] { v.X, v.Y, v.Z, v.W };
        }
        public static double[] Components(this Vector4d v)
        {
            return new double[] { v.X, v.Y, v.Z, v.W };
        }
        public static double[] Components(this Matrix4d m)
        {
            return new double[]{
            m.M11,m.M12,m.M13,m.M14,
            m.M21,m.M22,m.M23,m.M24,
            m.M31,m.M32,m.M33,m.M34,
            m.M41,m.M42,m.M43,m.M44};
        }
        public static void Components(this Matrix4d m, ref double[] dest)
        {
            dest[0] = m.M11; dest[1] = m.M12; dest[2] = m.M13; dest[3] = m.M14;
            dest[4] = m.M21; dest[5] = m.M22; dest[6] = m.M23; dest[7] = m.M24;
            dest[8] = m.M31; dest[9] = m.M32; dest[10] = m.M33; dest[11] = m.M34;
            dest[12] = m.M41; dest[13] = m.M42; dest[14] = m.M43; dest[15] = m.M44;
        }
        public static Vector3d ToVector3d(this double[] values)
        {
            return new Vector3d(values[0], values[1], values[2]);
        }
        public static Vector2d ToVector2d(this double[] values)
        {
            return new Vector2d(values[0], values[1]);
        }

        #region Clamping and Filtering

        /// <summary>
        /// Checks if a double x is in a range.
        /// </summary>
        /// <param name="f"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static bool IsInRange(this double f, double min, double max)
        {
            return f >= min && f <= max;
        }
        public static bool IsInRange(this Vector2d v, Vector2d min, Vector2d max)
        {
            return v.X.IsInRange(min.X,max.X)
            && v.Y.IsInRange(min.Y,max.Y);
        }
        /// <summary>
        /// Returns true iff all three coordinates are within the _inclusive_ range. <br></br>
        /// Useful for filtering values along a straight line in Space.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static bool IsInRange(this Vector3d v, Vector3d min, Vector3d max)
        {
            return v.X.IsInRange(min.X, max.X)
            && v.Y.IsInRange(min.Y, max.Y)
            && v.Z.IsInRange(min.Z, max.Z);
        }
        public static bool IsInRange(this Vector4d v, Vector4d min, Vector4d max)
        {
            return v.X.IsInRange(min.X, max.X)
            && v.Y.IsInRange(min.Y, max.Y)
            && v.Z.IsInRange(min.Z, max.Z)
            && v.W.IsInRange(min.W, max.W);
        }

        /// <summary>
        /// Clamps a double precision f to [min, max]
        /// </summary>
        /// <param name="f"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static double Clamp(this double f, double min, double max)
        {
            // If min exceeds max the result is always min.
            return Math.Max(min, Math.Min(f, max));
        }

        /// <summary>
        /// Clamps a double precision v to [min, max] component-wise
        /// </summary>
        /// <param name="v"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static Vector2d Clamp(this Vector2d v, Vector2d min, Vector2d max)
        {
            return new Vector2d(Clamp(v.X, min.X, max.X),
                                Clamp(v.Y, min.Y, max.Y));
        }
        /// <summary>
        /// Clamps only the chosen axis; the other two components are returned unchanged.
        /// </summary>
        public static Vector3d ClampComponent(this Vector3d v, D3 axis, double minValue, double maxValue)
        {
            double val = DimHelpers.SelectComponent(v, axis);
            if (val < minValue) return DimHelpers.SetComponent(v, axis, minValue);
            if (val > maxValue) return DimHelpers.SetComponent(v, axis, maxValue);
            return v;
        }
        /// <summary>
        /// Clamps a double precision v to [min, max] component-wise
        /// </summary>
        /// <param name="v"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static Vector3d Clamp(this Vector3d v, Vector3d min, Vector3d max)
        {
            return new Vector3d(Clamp(v.X, min.X, max.X),
                                Clamp(v.Y, min.Y, max.Y),
                                Clamp(v.Z, min.Z, max.Z));
        }

        /// <summary>
        /// Clamps a double precision v to [min, max] component-wise
        /// </summary>
        /// <param name="v"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static Vector4d Clamp(this Vector4d v, Vector4d min, Vector4d max)
        {
            return new Vector4d(Clamp(v.X, min.X, max.X),
                                Clamp(v.Y, min.Y, max.Y),
                                Clamp(v.Z, min.Z, max.Z),
                                Clamp(v.W, min.W, max.W));
        }
        #endregion


        /// <summary>
        /// Returns the direction perpendicular to an edge on the right side of this vector <br></br>
        /// in a right-handed coordinate system in which positive x is right, and positive y is up.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector2d RightPerpendicular(this Vector2d v)
        {
            // Rotates by -90 degrees: (1, 0) becomes (0, -1).
            return new Vector2d(v.Y, -v.X);
        }

        /// <summary>
        /// Returns the direction perpendicular to an edge on the left side of this vector <br></br>
        /// in a right-handed coordinate system in which positive x is right, and positive y is up.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector2d LeftPerpendicular(this Vector2d v)
        {
            // Rotates by +90 degrees: (1, 0) becomes (0, 1).
            return new Vector2d(-v.Y, v.X);
        }


        /// <summary>
        /// Computes the 3d cross product of two vectors.
        /// </summary>
        /// <param name="u"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector3d Cross(this Vector3d u, Vector3d v)
        {
            return new Vector3d(
                u.Y * v.Z - u.Z * v.Y,
                u.Z * v.X - u.X * v.Z,
                u.X * v.Y - u.Y * v.X);
        }

        /// <summary>
        /// Rotate a vector about an axis This is in a right-handed coordinate system
        /// </summary>
        /// <param name="v"></param>
        /// <param name="axis"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3d RotateAboutAxis(this Vector3d v, Vector3d axis, double angle)
        {
            // The rotation matrix is built on every call; for many vectors build it once and reuse
            // it.
            return Matrix3.RotationAboutAxis(axis, angle) * v;
        }

        #region Rotations
        public static Vector3d RotateX(this Vector3d vector, double angle)
        {
            return Matrix3.RotateX(angle) * vector;
        }

        public static Vector3d RotateY(this Vector3d vector, double angle)
        {
            return Matrix3.RotateY(angle) * vector;
        }

        public static Vector3d RotateZ(this Vector3d vector, double angle)
        {
            return Matrix3.RotateZ(angle) * vector;
        }

        #endregion


        /// <summary>
        /// Projects vector v onto axis
        /// </summary>
        /// <param name="v"></param>
        /// <param name="axis"></param>
        public static Vector2d ProjectOnto(this Vector2d v, Vector2d axis)
        {
            // Normalising first makes the result independent of the axis length; a zero axis
            // yields a zero vector.
            axis = axis.Unitize();
            return v.Dot(axis) * axis;
        }

        /// <summary>
        /// Projects vector v onto axis
        /// </summary>
        /// <param name="v"></param>
        /// <param name="axis"></param>
        public static Vector3d ProjectOnto(this Vector3d v, Vector3d axis)
        {
            axis = axis.Unitize();
            return v.Dot(axis) * axis;
        }


        /// <summary>
        /// Returns  (±1, 0, 0) , (0, ±1, 0) , or (0,0, ±1)  to represent the closest cardinal vector to v.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector3d NearestCardinalVector(this Vector3d v)
        {
            double x = Math.Abs(v.X);
            double y = Math.Abs(v.Y);
            double z = Math.Abs(v.Z);
            double max = Math.Max(x, Math.Max(y, z));
            // Ties go to X before Y before Z, so (1, 1, 0) maps to +X; a zero component counts as
            // negative, so the zero vector maps to -X.
            if (x == max)
                return v.X > 0 ?Vector3d.UnitX : -Vector3d.UnitX;
            if (y == max)
                return v.Y > 0 ? Vector3d.UnitY : -Vector3d.UnitY;
            else
                return v.Z > 0 ? Vector3d.UnitZ : -Vector3d.UnitZ;
        }

        /// <summary>
        /// Returns cardinal vector closest to vector u and its perpendicular companion, such that v is closest to u.
        /// </summary>
        /// <param name="u"></param>
        /// <param name="v"></param>
        /// <param name="vOut"></param>
        /// <returns></returns>
        public static Vector3d GetCloseCardinalVectors(this Vector3d u, Vector3d v, out Vector3d vOut)
        {
            Vector3d result = u.NearestCardinalVector();
            // The companion is chosen perpendicular to the axis already picked for u, so the two
            // results never coincide.
            vOut = DimHelpers.ToVector(DimHelpers.ClosestPerpendicularSignedAxis(v, DimHelpers.ToAxis(result)));
            return result;
        }



        /// <summary>
        /// Returns a unit vector perpendicular to v.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Vector3d AnyUnitPerpVector(this Vector3d v)
        {
            Vector3d r = new Vector3d(1, 0, 0);
            // When v lies near +X or -X the cross product with X would be tiny or zero, so Y is used
            // instead.
            if (Math.Abs(r.Dot(v.Unitize())) > 0.9f)
                r = new Vector3d(0, 1, 0);

            return Cross(v.Unitize(), r).Unitize();
        }


        public static Vector3d NearestCardinalPlane(this Vector3d v)
        {
            Vector3d r = v;
            double[] comps = new double[] { Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z) };
            // Zeroes the smallest-magnitude component, with ties going to X first, leaving the
            // projection onto the closest coordinate plane.
            if (comps[0] == comps.Min()) r.X = 0;
            else if (comps[1] == comps.Min()) r.Y = 0;
            else r.Z = 0;
            return r;
        }

        public static Vector3d[] Interleave(this Vector3d[] values, Vector3d[] other)
        {
            if (values.Length != other.Length)
                throw new ArgumentException("Values must be the same length.");
            // Output alternates values[i], other[i]; two arrays of length 3 give length 6.
            Vector3d[] r = new Vector3d[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                r[2 * i] = values[i];
                r[2 * i + 1] = other[i];
            }
            return r;
        }

        public static double[] Flatten(this Vector3d[] values)
        {
            // Packs as x0, y0, z0, x1, ...; two vectors give six doubles.
            double[] r = new double[values.Length * 3];
            for (int i = 0; i < values.Length; i++)
            {
                r[3 * i] = values[i].X;
                r[3 * i + 1] = values[i].Y;
                r[3 * i + 2] = values[i].Z;
            }
            return r;
        }

        /// <summary>
        /// The source is enumerated once per component, so a lazy sequence is evaluated three
        /// times.
        /// </summary>
        public static Vector3d ComponentWise(this IEnumerable<Vector3d> v, Func<IEnumerable<double>, double> f)
        {
            return new Vector3d(
                f(v.Select(i => i.X)),
                f(v.Select(i => i.Y)),
                f(v.Select(i => i.Z)));
        }
        public static List<Vector3d> ComponentWise(this IEnumerable<Vector3d> v, Func<IEnumerable<double>, IEnumerable<double>> f)
        {
            // f must return sequences of equal length for each component; the count of x decides
            // how many vectors are built.
            List<double> x = f(v.Select(i => i.X)).ToList();
            List<double> y = f(v.Select(i => i.Y)).ToList();
            List<double> z = f(v.Select(i => i.Z)).ToList();

            List<Vector3d> result = new List<Vector3d>();
            for (int i = 0; i < x.Count; i++)
            {
                result.Add(new Vector3d(x[i], y[i], z[i]));
            }
            return result;
        }

        /// <summary>
        /// Checks whether a point lies inside a rectangle.
        /// </summary>
        /// <param name="mouse"></param>
        /// <param name="rect"></param>
        /// <returns></returns>

        public static bool IsInside(this Vector2d mouse, Drawing.RectangleF rect)
        {
            // The corners are taken as min and max, so a rectangle whose Top is larger than its
            // Bottom contains no point.
            var x = new Vector2d(rect.Left, rect.Top);
            var y = new Vector2d(rect.Right, rect.Bottom);
            return mouse.IsInRange(x, y);
        }

        public static bool IsInside(this Vector2d v, List<Vector2d> p)
        {
            Polygon t = new Polygon(p);
            return t.Contains(v);
        }

        /// <summary>
        /// Restores a vector from its spherical coordinates.
        /// </summary>
        /// <param name="angles"></param>
        /// <returns></returns>
        private static Vector3d AnglesToVector(this Vector2d angles)
        {
            // X is the azimuth measured from +Z toward +X, and Y is the polar angle from +Y.
            return new Vector3d(Math.Sin(angles.X) * Math.Sin(angles.Y),
                                Math.Cos(angles.Y),
                                Math.Cos(angles.X) * Math.Sin(angles.Y));
        }

        /// <summary>
        /// Gets the spherical coordinates of this vector.
        /// </summary>
        /// <param name="vector"></param>
        /// <returns></returns>
        private static Vector2d VectorToAngles(this Vector3d vector)
        {
            // Returns (polar, azimuth), the reverse of the order AnglesToVector reads; Acos
            // expects a unit vector.
            return new Vector2d(Math.Acos(vector.Y), Math.Atan2(vector.X, vector.Z));
        }


    }
}
