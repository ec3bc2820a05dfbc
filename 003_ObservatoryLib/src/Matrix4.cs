namespace ObservatoryLib
{
    /// <summary>
    /// A 4x4 float matrix for GL uniforms, stored by rows in OpenTK's layout: vectors multiply
    /// from the left, so the translation sits in Row3 and the rows read in order give the
    /// column-major array GL expects.
    /// </summary>
    public struct Matrix4
    {
        public Vector4 Row0;
        public Vector4 Row1;
        public Vector4 Row2;
        public Vector4 Row3;

        public static readonly Matrix4 Identity = new Matrix4(
            1, 0, 0, 0,
            0, 1, 0, 0,
            0, 0, 1, 0,
            0, 0, 0, 1);

        public Matrix4(float m11, float m12, float m13, float m14,
                       float m21, float m22, float m23, float m24,
                       float m31, float m32, float m33, float m34,
                       float m41, float m42, float m43, float m44)
        {
            Row0 = new Vector4(m11, m12, m13, m14);
            Row1 = new Vector4(m21, m22, m23, m24);
            Row2 = new Vector4(m31, m32, m33, m34);
            Row3 = new Vector4(m41, m42, m43, m44);
        }
    }
}
