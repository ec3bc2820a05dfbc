/*
 * Extension methods on IDrawingBuilder that turn single values, single colors and flat vertex
 * lists into the parallel per-element arrays that the builder's own array methods take. Most color
 * overloads accept a double, a Color or an IColor, wrap the first two in RealColor and forward to
 * the IColor form. The IColor form either sends one-element arrays, or fills an array sized from
 * the builder's element count for that name. Shape helpers rebuild geometry first: polylines and
 * loops become start/end segment pairs, quads become two triangles sharing their first corner, and
 * flat vertex arrays are split into one array per corner. Triplicate and Quadplicate repeat each
 * per-shape value once per vertex.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;
using System.Linq;

namespace ObservatoryLib
{
    public static class IDrawingBuilderExtensions
    {
        /// <summary>
        /// The double and Color overloads only wrap the value in a RealColor, so every point-color
        /// path ends in the IColor overload or the builder's array method.
        /// </summary>
        public static void UpdatePointColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdatePointColor<TP, TV>(b, name, new RealColor(color), commit);
        public static void UpdatePointColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdatePointColor<TP, TV>(b, name, new RealColor(color), commit);
        /// <summary>
        /// Passes a one-element array to the builder; how a single entry is applied to a name
        /// holding several points is left to the builder.
        /// </summary>
        public static void UpdatePointColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            b.UpdatePointColors(name, new IColor[] { color }, commit);
        }

        public static void UpdatePointColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdatePointColors<TP, TV>(b, name, new RealColor(color), commit);
        public static void UpdatePointColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdatePointColors<TP, TV>(b, name, new RealColor(color), commit);
        /// <summary>
        /// Sizes the color array from NumberOfPointElements so it matches the element count the
        /// builder reports for this name. Every slot holds the same color instance, e.g. 5 points
        /// give an array of 5 references to one color.
        /// </summary>
        public static void UpdatePointColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var num = b.NumberOfPointElements(name);
            // With no elements the builder is never called, so no update and no commit happen for
            // this name.
            if (num == 0) return;
            var c = new IColor[num];
            for (int i = 0; i < num; i++)
                c[i] = color;
            b.UpdatePointColors(name, c, commit);
        }
        /// <summary>
        /// Converts element by element with LINQ, so the output keeps the input length and order; a
        /// null array throws ArgumentNullException from Select.
        /// </summary>
        public static void UpdatePointColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => b.UpdatePointColors(name, colors.Select(i => new RealColor(i)).ToArray(), commit);
        public static void UpdatePointColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => b.UpdatePointColors(name, colors.Select(i => new RealColor(i)).ToArray(), commit);
        public static void UpdatePointPosition<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, TV v1, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            b.UpdatePointPositions(name, new TV[] {v1}, commit);
        }



        /// <summary>
        /// Each endpoint is passed through LoneArray and handed to AddLines as the start and end
        /// arrays.
        /// </summary>
        public static void AddLine<TP, TV>(this IDrawingBuilder<TP, TV> b, TP p1, TP p2, double? width = null, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => b.AddLines(p1.LoneArray(), p2.LoneArray(), width, name, commit);
        /// <summary>
        /// Builds n-1 segments from n points, where segment i runs from points[i] to points[i+1].
        /// For example, points A,B,C give starts [A,B] and ends [B,C].
        /// </summary>
        public static void AddLinesConnected<TP,TV>(this IDrawingBuilder<TP, TV> b, TP[] points, double? width = null, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            // Zero or one point cannot form a segment, so the method returns without calling the
            // builder and without committing.
            if (points.Length <= 1) return;
            var n = points.Length - 1;
            var p1 = new TP[n];
            var p2 = new TP[n];
            for (int i = 0; i < n; i++)
            {
                p1[i] = points[i];
                p2[i] = points[i + 1];
            }
            b.AddLines(p1, p2, width, name, commit);
        }
        /// <summary>
        /// Closes the polyline by appending a Copy of the first point, so its last segment runs
        /// back to the start. For example, A,B,C,D become A,B,C,D,A' and give 4 segments. With two
        /// points this yields A-&gt;B and B-&gt;A.
        /// </summary>
        public static void AddLineLoop<TP, TV>(this IDrawingBuilder<TP, TV> b, TP[] points, double? width = null, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            if (points.Length <= 1) return;
            var ps = new TP[points.Length + 1];
            Array.Copy(points, ps, points.Length);
            // The closing vertex is a separate object made by Copy, not the same instance as
            // points[0].
            ps[points.Length] = points[0].Copy();
            AddLinesConnected(b, ps, width, name, commit);
        }
        /// <summary>
        /// The corners are joined in argument order and closed back to p1, so they must be given
        /// around the perimeter; otherwise the outline crosses itself.
        /// </summary>
        public static void AddLineBox<TP, TV>(this IDrawingBuilder<TP, TV> b, TP p1, TP p2, TP p3, TP p4, double? width = null, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var ps = new TP[] { p1, p2, p3, p4 };
            AddLineLoop<TP, TV>(b, ps, width, name, commit);
        }

        public static void UpdateLineColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double c, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColor<TP, TV>(b, name, new RealColor(c), commit);
        public static void UpdateLineColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color c, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColor<TP, TV>(b, name, new RealColor(c), commit);
        /// <summary>
        /// The same one-element array is passed as both start and end colors, so the line is
        /// colored uniformly.
        /// </summary>
        public static void UpdateLineColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor c, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var colors = new IColor[] { c };
            b.UpdateLineColors(name, colors, colors, commit);
        }
        public static void UpdateLineColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double c1, double c2, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColor<TP, TV>(b, name, new RealColor(c1), new RealColor(c2), commit);
        public static void UpdateLineColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color c1, Color c2, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColor<TP, TV>(b, name, new RealColor(c1), new RealColor(c2), commit);
        /// <summary>
        /// c1 goes to the start of the line and c2 to its end.
        /// </summary>
        public static void UpdateLineColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor c1, IColor c2, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var c1s = new IColor[] { c1 };
            var c2s = new IColor[] { c2 };
            b.UpdateLineColors(name, c1s, c2s, commit);
        }


        public static void UpdateLineColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColors<TP, TV>(b, name, new RealColor(color), commit);
        public static void UpdateLineColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColors<TP, TV>(b, name, new RealColor(color), commit);
        /// <summary>
        /// Counts the elements with NumberOfLineElements and returns early when there are none.
        /// Otherwise it fills every slot with the same color and goes through the IColor[] overload
        /// below.
        /// </summary>
        public static void UpdateLineColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var num = b.NumberOfLineElements(name);
            if (num == 0) return;
            var c = new IColor[num];
            for (int i = 0; i < num; i++)
                c[i] = color;
            UpdateLineColors(b, name, c, commit);
        }
        /// <summary>
        /// The RealColor[] result binds to the IColor[] overload through array covariance, so both
        /// ends receive the same colors.
        /// </summary>
        public static void UpdateLineColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColors(b, name, colors.Select(i => new RealColor(i)).ToArray(), commit);
        public static void UpdateLineColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateLineColors(b, name, colors.Select(i => new RealColor(i)).ToArray(), commit);
        /// <summary>
        /// The same array goes in as both start and end colors, so line i is drawn in the single
        /// color colors[i].
        /// </summary>
        public static void UpdateLineColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => b.UpdateLineColors(name, colors, colors, commit);
        /// <summary>
        /// Wraps each endpoint vector in a one-element array for the builder's position update.
        /// </summary>
        public static void UpdateLinePosition<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, TV v1, TV v2, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var v1s = new TV[] { v1 };
            var v2s = new TV[] { v2 };
            b.UpdateLinePositions(name, v1s, v2s, commit);
        }



        #region Tri


        public static void AddTri<TP, TV>(this IDrawingBuilder<TP, TV> b, TP p1, TP p2, TP p3, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => b.AddTris(p1.LoneArray(), p2.LoneArray(), p3.LoneArray(), name, commit);
        /// <summary>
        /// Splits the quad along the diagonal p1-p3 into triangles (p1,p2,p3) and (p1,p3,p4), so
        /// the corners must be given in order around the quad.
        /// </summary>
        public static void AddQuad<TP, TV>(this IDrawingBuilder<TP, TV> b, TP p1, TP p2, TP p3, TP p4, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var ps1 = new TP[] { p1, p1 };
            var ps2 = new TP[] { p2, p3 };
            var ps3 = new TP[] { p3, p4 };
            b.AddTris(ps1, ps2, ps3, name, commit);
        }

        /// <summary>
        /// Quad i becomes triangles 2i = (p1[i],p2[i],p3[i]) and 2i+1 = (p1[i],p3[i],p4[i]), the
        /// same split used by AddQuad. The count comes from p1 alone: for example, 2 quads give 4
        /// triangles. A shorter p2, p3 or p4 throws IndexOutOfRangeException, and extra entries in
        /// them are ignored.
        /// </summary>
        public static void AddQuads<TP, TV>(this IDrawingBuilder<TP, TV> b, TP[] p1, TP[] p2, TP[] p3, TP[] p4, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var num = p1.Length;
            var ps1 = new TP[2 * num];
            var ps2 = new TP[2 * num];
            var ps3 = new TP[2 * num];
            for (int i = 0; i < num; i++)
            {
                var i1 = 2*i;
                var i2 = i1 + 1;
                ps1[i1] = p1[i];
                ps1[i2] = p1[i];
                ps2[i1] = p2[i];
                ps2[i2] = p3[i];
                ps3[i1] = p3[i];
                ps3[i2] = p4[i];
            }
            b.AddTris(ps1, ps2, ps3, name, commit);
        }

        /// <summary>
        /// Reads the flat array three vertices at a time: triangle i uses p[3i], p[3i+1] and
        /// p[3i+2]. An empty array passes three empty arrays to the builder.
        /// </summary>
        public static void AddTris<TP, TV>(this IDrawingBuilder<TP, TV> b, TP[] p, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var num = p.Length / 3;
            // Integer division exposes a remainder. For example, 7 vertices give num = 2, and 6 !=
            // 7, so the call throws before anything is added.
            if (p.Length != num * 3)
                throw new Exception("The number of vertices in a set of triangles must be a multiple of 3");
            var p1 = new TP[num];
            var p2 = new TP[num];
            var p3 = new TP[num];
            var index = 0;
            for (int i = 0; i < num; i++)
            {
                p1[i] = p[index++];
                p2[i] = p[index++];
                p3[i] = p[index++];
            }
            b.AddTris(p1, p2, p3, name, commit);
        }
        /// <summary>
        /// Reads four consecutive vertices per quad and hands the four corner arrays to AddQuads,
        /// which performs the triangle split.
        /// </summary>
        public static void AddQuads<TP, TV>(this IDrawingBuilder<TP, TV> b, TP[] p, Name name = null, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var num = p.Length / 4;
            // Rejects lengths that are not a multiple of 4 in the same way as AddTris, before any
            // array is built.
            if (p.Length != num * 4)
                throw new Exception("The number of vertices in a set of quads must be a multiple of 4");
            var p1 = new TP[num];
            var p2 = new TP[num];
            var p3 = new TP[num];
            var p4 = new TP[num];
            var index = 0;
            for (int i = 0; i < num; i++)
            {
                p1[i] = p[index++];
                p2[i] = p[index++];
                p3[i] = p[index++];
                p4[i] = p[index++];
            }
            b.AddQuads(p1, p2, p3, p4, name, commit);
        }
        public static void UpdateTriColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColor<TP, TV>(b, name, new RealColor(color), commit);
        public static void UpdateTriColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColor<TP, TV>(b, name, new RealColor(color), commit);
        /// <summary>
        /// One color array is shared by all three corners, giving the triangle a single color.
        /// </summary>
        public static void UpdateTriColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var colors = new IColor[] { color };
            b.UpdateTriColors(name, colors, colors, colors, commit);
        }
        public static void UpdateTriColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double c1, double c2, double c3, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColor<TP, TV>(b, name, new RealColor(c1), new RealColor(c2), new RealColor(c3), commit);
        public static void UpdateTriColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color c1, Color c2, Color c3, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColor<TP, TV>(b, name, new RealColor(c1), new RealColor(c2), new RealColor(c3), commit);
        /// <summary>
        /// c1, c2 and c3 color the first, second and third corners of the triangle.
        /// </summary>
        public static void UpdateTriColor<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor c1, IColor c2, IColor c3, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var c1s = new IColor[] { c1 };
            var c2s = new IColor[] { c2 };
            var c3s = new IColor[] { c3 };
            b.UpdateTriColors(name, c1s, c2s, c3s, commit);
        }
        public static void UpdateTriColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColors<TP, TV>(b, name, new RealColor(color), commit);
        public static void UpdateTriColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColors<TP, TV>(b, name, new RealColor(color), commit);
        /// <summary>
        /// Sizes the array from NumberOfTriElements and returns early at zero, so nothing is
        /// committed. The same filled array is passed for all three corners.
        /// </summary>
        public static void UpdateTriColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor color, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var num = b.NumberOfTriElements(name);
            if (num == 0) return;
            var c = new IColor[num];
            for (int i = 0; i < num; i++)
                c[i] = color;
            b.UpdateTriColors(name, c, c, c, commit);
        }
        public static void UpdateTriColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, double[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColors(b, name, colors.Select(i => new RealColor(i)).ToArray(), commit);
        public static void UpdateTriColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, Color[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => UpdateTriColors(b, name, colors.Select(i => new RealColor(i)).ToArray(), commit);
        /// <summary>
        /// Passing one array for all three corners makes triangle i uniformly colors[i].
        /// </summary>
        public static void UpdateTriColors<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, IColor[] colors, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
            => b.UpdateTriColors(name, colors, colors, colors, commit);
        /// <summary>
        /// Wraps each corner vector in a one-element array for the builder's position update.
        /// </summary>
        public static void UpdateTriPosition<TP, TV>(this IDrawingBuilder<TP, TV> b, Name name, TV v1, TV v2, TV v3, bool commit = true) where TP : IPoint<TP, TV> where TV : IV<TV>
        {
            var vs1 = new TV[] { v1 };
            var vs2 = new TV[] { v2 };
            var vs3 = new TV[] { v3 };
            b.UpdateTriPositions(name, vs1, vs2, vs3, commit);
        }
        #endregion


        /// <summary>
        /// Repeats each value three times, turning per-triangle data into per-vertex data, where n
        /// is the target vertex count.
        /// </summary>
        public static T[] Triplicate<T>(this T[] c, int n)
            => Nplicate(c, n, 3);
        public static T[] Quadplicate<T>(this T[] c, int n)
            => Nplicate(c, n, 4);
        /// <summary>
        /// Expands c to length n by writing each entry d times in a row. If c does not have n/d
        /// entries, the input array itself is returned rather than a copy.
        /// </summary>
        private static T[] Nplicate<T>(T[] c, int n, int d)
        {
            var cs = c;
            // Integer division decides whether c holds one value per group of d. For example, c =
            // [a,b] with n = 6 and d = 3 matches, because 6/3 = 2.
            if (c.Length == n / d)
            {
                cs = new T[n];
                var index2 = 0;
                // The inner loop advances i d times for each source entry, so for the example
                // above cs becomes [a,a,a,b,b,b].
                for (int i = 0; i < n;)
                {
                    for (int k = 0; k < d; k++)
                        cs[i++] = c[index2];
                    index2++;
                }
            }
            return cs;
        }
    }
}
