/*
 * Converts between window pixels and world space using 4x4 matrices given as flat 16-element
 * arrays. UnProject turns mouse positions into normalized device coordinates, applies the inverse
 * projection and then the inverse view, and divides by W. The array-taking overloads invert the
 * matrices once and share them across every point. Project goes the other way: it multiplies by
 * the modelview and projection arrays in column-major order and optionally divides by the negated
 * eye-space depth. It then maps the result into a sub-area of the viewport and flips Y to pixel
 * rows.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public static class GLProjections
    {
        /// <summary>
        /// Unprojects at depth 0.
        /// </summary>
        public static Vector4d UnProject(ref double[] projF, double[] viewF, double[] viewportF, Vector2d mouse)
        {
            return UnProject(ref projF, viewF, viewportF, mouse, 0f);
        }

        public static Vector4d UnProject(ref double[] projF, double[] viewF, double[] viewportF, Vector2d mouse, float z)
        {
            var Proj = MatrixHelpers.FromFloatArray(projF);
            var View = MatrixHelpers.FromFloatArray(viewF);
            var viewInv = MatrixHelpers.Invert(View);
            return UnProject(MatrixHelpers.Invert(Proj), viewInv, viewportF, mouse, z);
        }

        public static Vector4d UnProject(Matrix4d projInv, Matrix4d viewInv, double[] viewportF, Vector2d mouse, float z)
        {
            // Width and height are taken as viewportF[2] - viewportF[0] and viewportF[3] -
            // viewportF[1], and the mouse position is used as given.
            double width = viewportF[2] - viewportF[0];
            double height = viewportF[3] - viewportF[1];

            Vector4d final;

            // Pixel to device coordinates: with width 800, x 400 gives 0 and x 0 gives -1. Y is
            // negated because pixel rows grow downwards, so y 0 on a height of 600 gives +1.
            final.X = 2.0 * mouse.X / width - 1;
            final.Y = -(2.0 * mouse.Y / height - 1);
            final.Z = z;
            final.W = 1;


            // The inverse projection takes the point from clip to eye space first, then the
            // inverse view takes it to world space; swapping the two gives a different point.
            MatrixHelpers.Transform(ref final, ref projInv, out final);
            MatrixHelpers.Transform(ref final, ref viewInv, out final);

            if (final.W > double.Epsilon || final.W < double.Epsilon)
            {
                // Only X, Y and Z are divided, and W is returned as computed.
                final.X /= final.W;
                final.Y /= final.W;
                final.Z /= final.W;
            }

            return new Vector4d(final.X, final.Y, final.Z, final.W);
        }

        public static Vector4d[] UnProject(ref double[] projF, double[] viewF, double[] viewportF, Vector2d[] mouse)
        {
            var Proj = MatrixHelpers.FromFloatArray(projF);
            var View = MatrixHelpers.FromFloatArray(viewF);
            var viewInv = MatrixHelpers.Invert(View);
            return UnProject(MatrixHelpers.Invert(Proj), viewInv, viewportF, mouse);

        }

        /// <summary>
        /// Same maths as the single-point overload, with depth fixed at 0 and the viewport size
        /// computed once for all points.
        /// </summary>
        public static Vector4d[] UnProject(Matrix4d projInv, Matrix4d viewInv, double[] viewportF, Vector2d[] mouse)
        {
            double width = viewportF[2] - viewportF[0];
            double height = viewportF[3] - viewportF[1];

            var final = new Vector4d[mouse.Length];

            for (int i = 0; i < mouse.Length; i++)
            {
                var m = mouse[i];
                Vector4d f;
                f.X = 2.0 * m.X / width - 1;
                f.Y = -(2.0 * m.Y / height - 1);
                f.Z = 0;
                f.W = 1;

                MatrixHelpers.Transform(ref f, ref projInv, out f);
                MatrixHelpers.Transform(ref f, ref viewInv, out f);

                if (f.W > double.Epsilon || f.W < double.Epsilon)
                {
                    f.X /= f.W;
                    f.Y /= f.W;
                    f.Z /= f.W;
                }

                final[i] = new Vector4d(f.X, f.Y, f.Z, f.W);
            }


            return final;
        }

        public static Vector2d Project(this Vector3d obj, double[] modelview, double[] projection, double[] viewport, RectangularArea screenArea, bool perspective)
        {
            // Allocates an eight-slot scratch buffer per call; passing one to the other overload
            // lets a caller reuse it.
            var fTempo = new double[8];
            return Project(obj, modelview, projection, viewport, screenArea, perspective, ref fTempo);

        }

        /// <summary>
        /// fTempo must hold at least eight doubles and is overwritten. Slots 0 to 3 hold the
        /// eye-space point, 4 to 6 the clip-space x, y and z, and 7 the reciprocal of the negated
        /// eye depth.
        /// </summary>
        public static Vector2d Project(this Vector3d obj, double[] modelview, double[] projection, double[] viewport, RectangularArea screenArea, bool perspective, ref double[] fTempo)
        {
            double objx = obj.X;
            double objy = obj.Y;
            double objz = obj.Z;

            // Matrices are read column-major, so elements 12, 13 and 14 carry the translation.
            fTempo[0] = modelview[0] * objx + modelview[4] * objy + modelview[8] * objz + modelview[12];
            fTempo[1] = modelview[1] * objx + modelview[5] * objy + modelview[9] * objz + modelview[13];
            fTempo[2] = modelview[2] * objx + modelview[6] * objy + modelview[10] * objz + modelview[14];
            fTempo[3] = modelview[3] * objx + modelview[7] * objy + modelview[11] * objz + modelview[15];

            fTempo[4] = projection[0] * fTempo[0] + projection[4] * fTempo[1] + projection[8] * fTempo[2] + projection[12] * fTempo[3];
            fTempo[5] = projection[1] * fTempo[0] + projection[5] * fTempo[1] + projection[9] * fTempo[2] + projection[13] * fTempo[3];
            fTempo[6] = projection[2] * fTempo[0] + projection[6] * fTempo[1] + projection[10] * fTempo[2] + projection[14] * fTempo[3];
            fTempo[7] = -fTempo[2];


            // Начало нормализации:
            fTempo[7] = 1.0 / fTempo[7];
            // Only perspective projections divide by depth; orthographic ones use the clip
            // coordinates as they are.
            if (perspective)
            {
                fTempo[4] *= fTempo[7];
                fTempo[5] *= fTempo[7];
                fTempo[6] *= fTempo[7];
            }



            // Device range -1..1 becomes 0..1 and then a fraction of screenArea: device x 0
            // becomes 0.5, and with screenArea X 0..1 it stays 0.5.
            double tempX = fTempo[4] * 0.5 + 0.5;
            double tempY = fTempo[5] * 0.5 + 0.5;

            tempX = screenArea.Min.X + tempX * (screenArea.Max.X - screenArea.Min.X);
            tempY = 1 - screenArea.Max.Y + tempY * (screenArea.Max.Y - screenArea.Min.Y);

            // Y is subtracted from viewport[3] to turn it into a pixel row: with viewport
            // 0,0,800,600 a tempX of 0.5 gives x 400 and a tempY of 0.25 gives row 450.
            var final = new Vector2d(
                viewport[0] + (viewport[2] - viewport[0]) * tempX,
                viewport[3] - (viewport[3] - viewport[1]) * tempY
            );

            return final;
        }

    }

}
