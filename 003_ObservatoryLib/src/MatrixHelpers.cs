/*
 * Turns GL's column-major double[16] arrays into Matrix4d, inverts a Matrix4d, and multiplies a
 * row vector by one. Invert expands the determinant by 2x2 minors of the top and bottom row pairs
 * and reuses those minors for every cofactor.
 */
namespace ObservatoryLib
{
    /// <summary>
    /// Helpers between GL's column-major double[16] arrays and Matrix4d.
    /// </summary>
    public static class MatrixHelpers
    {
        /// <summary>
        /// Reads a column-major GL array (as VectorExtensions.Components writes it) back into a
        /// Matrix4d.
        /// </summary>
        public static Matrix4d FromFloatArray(this double[] m)
        {
            // Values go to M11..M44 in reading order, so m[12], m[13], m[14] land in the fourth
            // row, where the translation sits; an array shorter than 16 throws.
            return new Matrix4d(
                m[0], m[1], m[2], m[3],
                m[4], m[5], m[6], m[7],
                m[8], m[9], m[10], m[11],
                m[12], m[13], m[14], m[15]);
        }

        /// <summary>
        /// The inverse through the adjugate; a singular matrix gives non-finite entries.
        /// </summary>
        public static Matrix4d Invert(this Matrix4d m)
        {
            // s0..s5 are the six 2x2 minors of rows one and two, one per pair of columns.
            double s0 = m.M11 * m.M22 - m.M21 * m.M12;
            double s1 = m.M11 * m.M23 - m.M21 * m.M13;
            double s2 = m.M11 * m.M24 - m.M21 * m.M14;
            double s3 = m.M12 * m.M23 - m.M22 * m.M13;
            double s4 = m.M12 * m.M24 - m.M22 * m.M14;
            double s5 = m.M13 * m.M24 - m.M23 * m.M14;

            // c0..c5 are the matching minors of rows three and four, each paired with the s minor
            // of the complementary columns.
            double c5 = m.M33 * m.M44 - m.M43 * m.M34;
            double c4 = m.M32 * m.M44 - m.M42 * m.M34;
            double c3 = m.M32 * m.M43 - m.M42 * m.M33;
            double c2 = m.M31 * m.M44 - m.M41 * m.M34;
            double c1 = m.M31 * m.M43 - m.M41 * m.M33;
            double c0 = m.M31 * m.M42 - m.M41 * m.M32;

            // For the identity only s0 and c5 are 1, so the determinant is 1 and inv is 1.
            double inv = 1.0 / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);

            // Each entry is a cofactor built from those minors, placed transposed to form the
            // adjugate.
            return new Matrix4d(
                (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * inv,
                (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * inv,
                (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * inv,
                (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * inv,

                (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * inv,
                (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * inv,
                (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * inv,
                (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * inv,

                (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * inv,
                (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * inv,
                (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * inv,
                (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * inv,

                (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * inv,
                (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * inv,
                (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * inv,
                (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * inv);
        }

        /// <summary>
        /// result = v * m (v as a row vector), the order of OpenTK's Vector4d.Transform; result may
        /// be v itself.
        /// </summary>
        public static void Transform(ref Vector4d v, ref Matrix4d m, out Vector4d result)
        {
            // All four sums read v before result is assigned, which is why result may alias v;
            // with W = 1 the fourth row adds the translation, with W = 0 it adds nothing.
            result = new Vector4d(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
                v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);
        }
    }
}
