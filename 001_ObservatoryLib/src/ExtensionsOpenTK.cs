/*
 * Copies the library's own vector and matrix types, component by component, into the matching
 * OpenTK types. Code can keep its own math types and convert only where an OpenTK call needs one.
 * The matrix keeps its row order: Row0 becomes the first row of the OpenTK matrix, and so on down
 * to Row3.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public static class ExtensionsOpenTK
    {
        public static global::OpenTK.Vector2 OpenTK(this Vector2 v)
        {
            return new global::OpenTK.Vector2(v.X, v.Y);
        }

        public static global::OpenTK.Vector3 OpenTK(this Vector3 v)
        {
            return new global::OpenTK.Vector3(v.X, v.Y, v.Z);
        }

        public static global::OpenTK.Vector4 OpenTK(this Vector4 v)
        {
            return new global::OpenTK.Vector4(v.X, v.Y, v.Z, v.W);
        }

        public static global::OpenTK.Matrix4 OpenTK(this Matrix4 m)
        {
            return new global::OpenTK.Matrix4(
                m.Row0.X, m.Row0.Y, m.Row0.Z, m.Row0.W,
                m.Row1.X, m.Row1.Y, m.Row1.Z, m.Row1.W,
                m.Row2.X, m.Row2.Y, m.Row2.Z, m.Row2.W,
                m.Row3.X, m.Row3.Y, m.Row3.Z, m.Row3.W
                );
        }
    }
}
