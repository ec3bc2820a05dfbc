/*
 * Extension methods that let callers draw on a builder whose x axis is RealTime and y axis is Real
 * using plain DateTime, double and colour values. Each overload wraps its coordinates (DateTime
 * into RealTime, double into Real) and forwards to the general IDrawingBuilderExtensions2d method
 * of the same name, which does the drawing. Point overloads instead build a Point2 themselves and
 * call the builder's AddPoint. Where a colour arrives as a double or a Drawing.Color, some
 * overloads first turn it into an IColor and call a sibling in this class. Other overloads pass it
 * through unchanged. The optional name and commit values always travel to the target call
 * untouched.
 */
using System;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Every method extends only IDrawingBuilder&lt;Point2&lt;RealTime, Real&gt;, V2&lt;RealTime,
    /// Real&gt;&gt;, so these overloads show up only on builders of that exact generic type.
    /// </summary>
    public static class IDrawingBuilderRealTimeExtensions2d
    {
        /// <summary>
        /// The Point2 constructor receives the raw DateTime, double and IColor, so conversion to
        /// RealTime and Real is left to it. The finished point then goes to the builder's AddPoint
        /// overload that takes a prepared point, along with size, name and commit.
        /// </summary>
        public static void AddPoint(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x, double y, IColor c, double? size, Name name = null, bool commit = true)
        { b.AddPoint(new Point2<RealTime, Real>(x, y, c), size, name, commit); }
  
        /// <summary>
        /// Same path as the IColor version, except the colour is passed to the Point2 constructor
        /// as a plain double.
        /// </summary>
        public static void AddPoint(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x, double y, double c, double? size, Name name = null, bool commit = true)
        { b.AddPoint(new Point2<RealTime, Real>(x, y, c), size, name, commit); }

        /// <summary>
        /// Same path as the IColor version, except the colour is a Drawing.Color handed straight to
        /// the Point2 constructor.
        /// </summary>
        public static void AddPoint(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x, double y, Drawing.Color c, double? size, Name name = null, bool commit = true)
        { b.AddPoint(new Point2<RealTime, Real>(x, y, c), size, name, commit); }

        /// <summary>
        /// Select with ToArray builds new RealTime and Real arrays up front, so the general method
        /// gets finished arrays rather than lazy sequences. A null x or y throws from Select before
        /// anything is drawn. No length check between x, y and sizes happens here. One IColor is
        /// shared by all points.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b, DateTime[] x, double [] y, IColor c,
            double?[] sizes = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddPoints(b,   x .Select(i => new RealTime(i)).ToArray(),   y.Select(i => new Real(i)).ToArray(),   c,  
              sizes,  name, commit);

        /// <summary>
        /// Wraps the Drawing.Color in a RealColor and calls another AddPoints of this class with
        /// the raw arrays, so the DateTime and double conversion happens only in that overload.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b, DateTime[] x, double[] y, Drawing.Color c,
    double?[] sizes = null, Name name = null, bool commit = true) =>
    AddPoints(b, x, y, new RealColor(c), sizes, name, commit);

        /// <summary>
        /// Same as the Drawing.Color version: the double colour becomes a RealColor, and the raw
        /// arrays are sent to a sibling overload that converts them.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b, DateTime[] x, double[] y, double c,
            double?[] sizes = null, Name name = null, bool commit = true) =>
            AddPoints(b, x, y, new RealColor(c), sizes, name, commit);

        /// <summary>
        /// Per-point colours: the IColor array is forwarded unchanged, and only x and y are
        /// converted. Matching the colour array to the point count is left to the general method.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b, DateTime[] x, double[] y, IColor[] c,
            double?[] sizes = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddPoints(b, x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c,
              sizes, name, commit);

        /// <summary>
        /// The Drawing.Color array is forwarded as it is, with no RealColor wrapping. This differs
        /// from the single-colour Drawing.Color overload, which wraps first.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b, DateTime[] x, double[] y, Drawing.Color[] c,
            double?[] sizes = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddPoints(b, x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c,
              sizes, name, commit);

        /// <summary>
        /// The double array of colours is forwarded unchanged, and only the coordinates are
        /// converted.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b, DateTime[] x, double[] y, double[] c,
            double?[] sizes = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddPoints(b, x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c,
              sizes, name, commit);

        // +++ Lines +++
        public static void AddLine(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, IColor c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLine(b,
            new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), c, width, name, commit);
        /// <summary>
        /// Unlike the other AddLine overloads, this one declares name before width and forwards
        /// them to the general AddLine in that same order. Positional callers must pass the name
        /// third from the end here, not the width.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, double c, Name name = null, double? width = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLine(b,
            new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), c, name, width, commit);
        /// <summary>
        /// Each endpoint is wrapped separately: x1 and x2 become RealTime, y1 and y2 become Real.
        /// The Drawing.Color goes through unchanged.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, Drawing.Color c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLine(b,
            new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), c, width, name, commit);
        /// <summary>
        /// Takes two IColor values passed in endpoint order, c1 with (x1, y1) and c2 with (x2, y2).
        /// How they are applied along the line is decided by the general AddLine.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, IColor c1, IColor c2, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLine(b,
            new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), c1, c2, width, name, commit);
        /// <summary>
        /// Two-colour variant with double colours; both are forwarded in endpoint order without
        /// conversion.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, double c1, double c2, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLine(b,
            new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), c1, c2, width, name, commit);
        /// <summary>
        /// Two-colour variant with Drawing.Color values, forwarded unchanged in endpoint order.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, Drawing.Color c1, Drawing.Color c2, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLine(b,
            new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), c1, c2, width, name, commit);

        /// <summary>
        /// Converts both coordinate arrays with Select and ToArray and forwards the per-vertex
        /// IColor array. A null x or y throws during that conversion.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor[] c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLinesConnected(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// Per-vertex double colours, forwarded unchanged after the coordinate arrays are
        /// converted.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, double[] c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLinesConnected(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// Per-vertex Drawing.Color values, forwarded unchanged after the coordinate arrays are
        /// converted.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, Drawing.Color[] c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLinesConnected(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// One IColor for the whole polyline. Only the coordinate arrays are rebuilt.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLinesConnected(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// One double colour for the whole polyline, passed through without wrapping.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, double c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLinesConnected(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// One Drawing.Color for the whole polyline, passed through without wrapping.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, Drawing.Color c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLinesConnected(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// Converts coordinates as AddLinesConnected does but forwards to the general AddLineLoop.
        /// Any difference in how the vertices are joined lies there.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor[] c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLineLoop(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// Per-vertex double colours for AddLineLoop, forwarded unchanged.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, double[] c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLineLoop(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// Per-vertex Drawing.Color values for AddLineLoop, forwarded unchanged.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, Drawing.Color[] c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLineLoop(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// One IColor for the whole loop.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLineLoop(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// One double colour for the whole loop, not wrapped before forwarding.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, double c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLineLoop(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// One Drawing.Color for the whole loop, not wrapped before forwarding.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, Drawing.Color c, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddLineLoop(b,
            x.Select(i => new RealTime(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);

        /// <summary>
        /// The double colour goes through ToObsColor, and the call lands on the IColor overload
        /// below. That way all three AddPointsAndLines variants share one conversion path. pSize
        /// and width are forwarded as given.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, double c, double? pSize = null, double? width = null, Name name = null, bool commit = true) =>
            AddPointsAndLines(b, x, y, c.ToObsColor(), pSize, width, name, commit);        
        
        /// <summary>
        /// The Drawing.Color goes through ToObsColor before reaching the IColor overload. The
        /// coordinate arrays are still untouched at this point.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, Drawing.Color c, double? pSize = null, double? width = null, Name name = null, bool commit = true) =>
            AddPointsAndLines(b, x, y, c.ToObsColor(), pSize, width, name, commit);

        /// <summary>
        /// Converts the coordinate arrays with the ForObs extension instead of Select, then calls
        /// the general AddPointsAndLines with the point size and line width.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor c, double? pSize = null, double? width = null, Name name = null, bool commit = true) =>
            IDrawingBuilderExtensions2d.AddPointsAndLines(b,
                x.ForObs(), y.ForObs(), c, pSize, width, name, commit);


        /// <summary>
        /// Each of the three vertices is wrapped one value at a time into RealTime and Real. A
        /// single IColor is forwarded for the whole triangle.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, DateTime x3, double y3, IColor c, Name name = null,
            bool commit = true) => IDrawingBuilderExtensions2d.AddTri(b, new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), new RealTime(x3), new Real(y3), c, name, commit);

        /// <summary>
        /// Same vertex wrapping with one Drawing.Color, forwarded without conversion.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, DateTime x3, double y3, Drawing.Color c, Name name = null,
            bool commit = true) => IDrawingBuilderExtensions2d.AddTri(b, new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), new RealTime(x3), new Real(y3), c, name, commit);

        /// <summary>
        /// Same vertex wrapping with one double colour, forwarded without conversion.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime x1, double y1, DateTime x2, double y2, DateTime x3, double y3, double c, Name name = null,
            bool commit = true) => IDrawingBuilderExtensions2d.AddTri(b, new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), new RealTime(x3), new Real(y3), c, name, commit);

        /// <summary>
        /// One IColor per vertex, passed in vertex order: c1 with (x1, y1), c2 with (x2, y2), c3
        /// with (x3, y3).
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
           DateTime x1, double y1, DateTime x2, double y2, DateTime x3, double y3, IColor c1, IColor c2, IColor c3, Name name = null,
           bool commit = true) => IDrawingBuilderExtensions2d.AddTri(b, new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), new RealTime(x3), new Real(y3), c1, c2, c3, name, commit);

        /// <summary>
        /// Per-vertex Drawing.Color values, forwarded in vertex order.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
           DateTime x1, double y1, DateTime x2, double y2, DateTime x3, double y3, Drawing.Color c1, Drawing.Color c2, Drawing.Color c3, Name name = null,
           bool commit = true) => IDrawingBuilderExtensions2d.AddTri(b, new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), new RealTime(x3), new Real(y3), c1, c2, c3, name, commit);

        /// <summary>
        /// Per-vertex double colours, forwarded in vertex order.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
         DateTime x1, double y1, DateTime x2, double y2, DateTime x3, double y3, double c1, double c2, double c3, Name name = null,
         bool commit = true) => IDrawingBuilderExtensions2d.AddTri(b, new RealTime(x1), new Real(y1), new RealTime(x2), new Real(y2), new RealTime(x3), new Real(y3), c1, c2, c3, name, commit);


        /// <summary>
        /// Flat coordinate arrays are converted with ForObs, and one IColor is forwarded. Splitting
        /// the arrays into triangles and checking their lengths happen in the general AddTris.
        /// </summary>
        public static void AddTris(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor c, Name name = null,
            bool commit = true) => IDrawingBuilderExtensions2d.AddTris(b, x.ForObs(), y.ForObs(), c, name, commit);

        /// <summary>
        /// Same as the single-colour AddTris, but the IColor array is forwarded so the general
        /// method can colour vertices separately.
        /// </summary>
        public static void AddTris(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor[] c, Name name = null,
            bool commit = true) => IDrawingBuilderExtensions2d.AddTris(b, x.ForObs(), y.ForObs(), c, name, commit);

        /// <summary>
        /// Converts the flat coordinate arrays with ForObs and forwards one IColor. Grouping the
        /// vertices into quads is done by the general AddQuads.
        /// </summary>
        public static void AddQuads(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor c, Name name = null,
            bool commit = true) => IDrawingBuilderExtensions2d.AddQuads(b,
           x.ForObs(), y.ForObs(), c, name, commit);

        /// <summary>
        /// The per-vertex IColor array is forwarded unchanged, and only the coordinates are
        /// converted with ForObs.
        /// </summary>
        public static void AddQuads(this IDrawingBuilder<Point2<RealTime, Real>, V2<RealTime, Real>> b,
            DateTime[] x, double[] y, IColor[] c, Name name = null,
            bool commit = true) => IDrawingBuilderExtensions2d.AddQuads(b,
            x.ForObs(), y.ForObs(), c, name, commit);
    }
}
