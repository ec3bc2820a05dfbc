using System;
using ObservatoryLib.Drawing;
using System.Linq;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    /// <summary>
    /// Overloads for two-dimensional builders. Each one lowers its colour form, whether a number, a
    /// Color or an IColor, to IColor and then calls the point-based builder methods. The coordinate
    /// arrays are always joined by index through MakeVectors.
    /// </summary>
    public static class IDrawingBuilderExtensions2d
    {
        #region Points2

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddPoint(IDrawingBuilder{Point}, V3, IColor,double?,Name,bool)"/> 
        public static void AddPoint<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x, TY y, IColor c, double? size = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // The point and its colour are packed into a single vertex. Size, name and commit are
            // forwarded unchanged.
            b.AddPoint(new Point2<TX, TY>(x, y, c), size, name, commit);
        }

        /// <inheritdoc cref="AddPoint{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, IColor,double?,Name,bool)"/> 
        public static void AddPoint<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x, TY y, double c, double? size = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddPoint(x, y, new RealColor(c), size, name, commit);
        }

        /// <inheritdoc cref="AddPoint{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, IColor,double?,Name,bool)"/> 
        public static void AddPoint<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x, TY y, Drawing.Color c, double? size = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddPoint(x, y, new RealColor(c), size, name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddPoint(IDrawingBuilder{Point}, V3, IColor[],double?,Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // One colour goes to every point. sizes is passed through unchanged, so any length
            // check on it belongs to the builder.
            var xy = MakePoints(x, y, c);
            b.AddPoints(xy, sizes, name, commit);
        }

        /// <inheritdoc cref="AddPoints{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor,double?[],Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, double c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddPoints(x, y, new RealColor(c), sizes, name, commit);
        }

        /// <inheritdoc cref="AddPoints{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor,double?[],Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, Drawing.Color c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddPoints(x, y, new RealColor(c), sizes, name, commit);
        }

        /// <inheritdoc cref="AddPoints{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor,double?[],Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor[] c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakePoints(x, y, c);
            b.AddPoints(xy, sizes, name, commit);
        }


        /// <inheritdoc cref="AddPoints{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[],double?[],Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, Drawing.Color[] c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Converts the colours and then defers to the IColor[] overload, so the same length
            // rule applies: at least one colour per point.
            b.AddPoints(x, y, c.ToObsColors(), sizes, name, commit);
        }

        /// <inheritdoc cref="AddPoints{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[],double?[],Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, double[] c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddPoints(x, y, c.ToObsColors(), sizes, name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddPoint(IDrawingBuilder{Point}, V3, IColor[],double?,Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, V2<TX, TY>[] xy, IColor c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xyc = MakePoints(xy, c);
            b.AddPoints(xyc, sizes, name,commit);
        }

        /// <inheritdoc cref="AddPoints{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, V2{TX,TY }[], IColor,double?[],Name,bool)"/>
        public static void AddPoints<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, V2<TX,TY>[] xy, IColor[] c, double?[] sizes = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xyc = MakePoints(xy, c);
            b.AddPoints(xyc, sizes, name, commit);
        }

        #endregion
        #region Lines2
        /// <inheritdoc cref="IDrawingBuilderExtensions.AddLine(IDrawingBuilder{Point}, V3, V3, IColor, IColor, double?, Name, bool)"/>
        public static void AddLine<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, IColor c1, IColor c2, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // The first point takes c1 and the second takes c2, so swapping the coordinates
            // without swapping the colours reverses the gradient.
            b.AddLine(new Point2<TX, TY>(new V2<TX, TY>(x1, y1), c1), new Point2<TX, TY>(new V2<TX, TY>(x2, y2), c2), width, name, commit);
        }
        /// <inheritdoc cref="AddLine{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, IColor, IColor, double?, Name, bool)"/>
        public static void AddLine<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, double c1, double c2, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddLine(x1, y1, x2, y2, new RealColor(c1), new RealColor(c2), width, name, commit);
        }

        /// <inheritdoc cref="AddLine{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, IColor, IColor, double?, Name, bool)"/>
        public static void AddLine<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, Drawing.Color c1, Drawing.Color c2, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddLine(x1, y1, x2, y2, new RealColor(c1), new RealColor(c2), width, name, commit);
        }

        /// <inheritdoc cref="AddLine{TX, TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, IColor, IColor, double?, Name, bool)"/>
        public static void AddLine<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, IColor c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Both ends get the same colour, which gives a single-colour line through the
            // two-colour overload.
            b.AddLine(x1, y1, x2, y2, c, c, width, name, commit);
        }

        /// <inheritdoc cref="AddLine{TX, TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, IColor, double?, Name, bool)"/>
        public static void AddLine<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, double c, Name name = null, double? width = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // The colour and the name come before width here, unlike the sibling overloads, so
            // positional callers must pass the name before width. Both ends get the same colour.
            b.AddLine(x1, y1, x2, y2, c, c, width, name, commit);
        }

        /// <inheritdoc cref="AddLine{TX, TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, IColor, double?, Name, bool)"/>
        public static void AddLine<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, Drawing.Color c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddLine(x1, y1, x2, y2, c, c, width, name, commit);
        }

        //Connected

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddLinesConnected(IDrawingBuilder{Point}, V3[], IColor[], double?, Name, bool)"/>
        public static void AddLinesConnected<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor[] c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakePoints(x, y, c);
            b.AddLinesConnected(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLinesConnected{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLinesConnected<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, double[] c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Wraps each numeric value as a colour, one per vertex. The colour count must still
            // reach the vertex count, as MakePoints requires.
            var xy = MakePoints(x, y, c.Select(i=>new RealColor(i)).ToArray());
            b.AddLinesConnected(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLinesConnected{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLinesConnected<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, Drawing.Color[] c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakePoints(x, y, c.Select(i => new RealColor(i)).ToArray());
            b.AddLinesConnected(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLinesConnected{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLinesConnected<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakePoints(x, y, c);
            b.AddLinesConnected(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLinesConnected{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLinesConnected<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, double c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddLinesConnected(x, y, new RealColor(c), width, name, commit);
        }

        /// <inheritdoc cref="AddLinesConnected{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLinesConnected<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, Drawing.Color c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddLinesConnected(x, y, new RealColor(c), width, name, commit);
        }

        //Line loops

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddLineLoop(IDrawingBuilder{Point}, V3[], IColor[], double?, Name, bool)"/>
        public static void AddLineLoop<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor[] c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakePoints(x, y, c);
            b.AddLineLoop(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLineLoop{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLineLoop<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, double[] c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Wraps each numeric value as a colour, one per vertex. The loop closing is left to
            // the builder's AddLineLoop.
            var xy = MakePoints(x, y, c.Select(i => new RealColor(i)).ToArray());
            b.AddLineLoop(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLineLoop{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLineLoop<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, Drawing.Color[] c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakePoints(x, y, c.Select(i => new RealColor(i)).ToArray());
            b.AddLineLoop(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLineLoop{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLineLoop<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakePoints(x, y, c);
            b.AddLineLoop(xy, width, name, commit);
        }

        /// <inheritdoc cref="AddLineLoop{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLineLoop<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, double c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddLineLoop(x, y, new RealColor(c), width, name, commit);
        }

        /// <inheritdoc cref="AddLineLoop{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], IColor[], double?, Name, bool)"/>
        public static void AddLineLoop<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, Drawing.Color c, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddLineLoop(x, y, new RealColor(c), width, name, commit);
        }
        #endregion
        #region Other2
        /// <inheritdoc cref="IDrawingBuilderExtensions.AddPointsAndLines(IDrawingBuilder{Point}, V3[], IColor, double?, double?, Name, bool)"/>
        public static void AddPointsAndLines<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, double c, double? pSize = null, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddPointsAndLines(x, y, c.ToObsColor(), pSize, width, name, commit);
        }

        /// <inheritdoc cref="AddPointsAndLines{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX[], TY[], double, double?, double?, Name, bool)"/>
        public static void AddPointsAndLines<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, Drawing.Color c, double? pSize = null, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddPointsAndLines(x, y, c.ToObsColor(), pSize, width, name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddPointsAndLines(IDrawingBuilder{Point}, V3[], IColor, double?, double?, Name, bool)"/>
        public static void AddPointsAndLines<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor c, double? pSize = null, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Builds one entry per x value, all referring to the same colour, so the per-vertex
            // overload can be reused. Its length follows x. A y of a different length is still
            // caught when the vectors are built.
            b.AddPointsAndLines(x, y, x.ToArray((i) => c), pSize, width, name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddPointsAndLines(IDrawingBuilder{Point}, V3[], IColor, double?, double?, Name, bool)"/>
        public static void AddPointsAndLines<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor[] c, double? pSize = null, double? width = null, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Sizes are only built when a point size is given. A null pSize passes null through,
            // so the builder's own default size applies.
            var sizes = pSize == null ? null : x.ToSizes(pSize.Value);

            // Points are added before the connected lines, each with the same name and commit
            // flag, so the two calls give two separate submissions. When commit is true, the
            // points are already committed before the lines are added.
            b.AddPoints(x, y, c, sizes, name, commit);
            // Reuses the same colour array as the points, so each point and the line vertex at
            // that position share one colour.
            b.AddLinesConnected(x, y, c, width, name, commit);
        }
        #endregion
        #region Tri2
        /// <inheritdoc cref="IDrawingBuilderExtensions.AddTri(IDrawingBuilder{Point}, V3, V3, V3, IColor, IColor, IColor, Name, bool)"/>
        public static void AddTri<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, IColor c1, IColor c2, IColor c3, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddTri(new Point2<TX, TY>(x1, y1, c1), new Point2<TX, TY>(x2, y2, c2), new Point2<TX, TY>(x3, y3, c3), name, commit);
        }

        /// <inheritdoc cref="AddTri{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, IColor, IColor, IColor, Name, bool)"/>
        public static void AddTri<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, double c1, double c2, double c3, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddTri(x1, y1, x2, y2, x3, y3, new RealColor(c1), new RealColor(c2), new RealColor(c3), name, commit);
        }

        /// <inheritdoc cref="AddTri{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, IColor, IColor, IColor, Name, bool)"/>
        public static void AddTri<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, Drawing.Color c1, Drawing.Color c2, Drawing.Color c3, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddTri(x1, y1, x2, y2, x3, y3, new RealColor(c1), new RealColor(c2), new RealColor(c3), name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddTri(IDrawingBuilder{Point}, V3, V3, V3, IColor, IColor, IColor, Name, bool)"/>
        public static void AddTri<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, IColor c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // All three vertices share c, which gives a flat-coloured triangle through the
            // per-vertex overload.
            b.AddTri(x1, y1, x2, y2, x3, y3, c, c, c, name, commit);
        }

        /// <inheritdoc cref="AddTri{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, IColor, Name, bool)"/>
        public static void AddTri<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, double c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddTri(x1, y1, x2, y2, x3, y3, c, c, c, name, commit);
        }

        /// <inheritdoc cref="AddTri{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, IColor, Name, bool)"/>
        public static void AddTri<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, Drawing.Color c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddTri(x1, y1, x2, y2, x3, y3, c, c, c, name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddTris(IDrawingBuilder{Point}, V3[], IColor[], Name, bool)"/>
        public static void AddTris<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // One colour goes to every vertex. The vertex count is passed through as given, so
            // grouping into triangles is left to the builder.
            var v = MakePoints(x, y, c);
            b.AddTris(v, name, commit);
        }
        /// <inheritdoc cref="IDrawingBuilderExtensions.AddTris(IDrawingBuilder{Point}, V3[], IColor[], Name, bool)"/>
        public static void AddTris<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor[] c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Spreads the colour array so each vertex of every triangle gets one, with x.Length as
            // the target count. The result replaces c, so the caller's array is left as it was and
            // MakePoints below sees one colour per vertex.
            c = c.Triplicate(x.Length);
            var v = MakePoints(x, y, c);
            b.AddTris(v, name, commit);
        }
        #endregion
        #region Quad2
        /// <inheritdoc cref="IDrawingBuilderExtensions.AddQuad(IDrawingBuilder{V3}, V3, V3, V3,V3, IColor, IColor, IColor, IColor, Name, bool)"/>
        public static void AddQuad<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, TX x4, TY y4, IColor c1, IColor c2, IColor c3, IColor c4, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddQuad(new Point2<TX, TY>(x1, y1, c1), new Point2<TX, TY>(x2, y2, c2), new Point2<TX, TY>(x3, y3, c3), new Point2<TX, TY>(x4, y4, c4), name, commit);
        }

        /// <inheritdoc cref="AddQuad{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, TX, TY, IColor, IColor, IColor, IColor, Name, bool)"/>
        public static void AddQuad<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, TX x4, TY y4, double c1, double c2, double c3, double c4, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddQuad(x1, y1, x2, y2, x3, y3, x4, y4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);
        }

        /// <inheritdoc cref="AddQuad{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, TX, TY, IColor, IColor, IColor, IColor, Name, bool)"/>
        public static void AddQuad<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, TX x4, TY y4, Drawing.Color c1, Drawing.Color c2, Drawing.Color c3, Drawing.Color c4, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddQuad(x1, y1, x2, y2, x3, y3, x4, y4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddQuad(IDrawingBuilder{V3}, V3, V3, V3,V3, IColor, IColor, IColor, IColor, Name, bool)"/>
        public static void AddQuad<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, TX x4, TY y4, IColor c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // All four vertices share c, which gives a flat-coloured quad through the per-vertex
            // overload.
            b.AddQuad(x1, y1, x2, y2, x3, y3, x4, y4, c, c, c, c, name, commit);
        }

        /// <inheritdoc cref="AddQuad{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, TX, TY, IColor, Name, bool)"/>
        public static void AddQuad<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, TX x4, TY y4, double c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddQuad(x1, y1, x2, y2, x3, y3, x4, y4, c, c, c, c, name, commit);
        }

        /// <inheritdoc cref="AddQuad{TX,TY}(IDrawingBuilder{Point2{TX,TY}, V2{TX,TY }}, TX, TY, TX, TY, TX, TY, TX, TY, IColor, Name, bool)"/>
        public static void AddQuad<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX x1, TY y1, TX x2, TY y2, TX x3, TY y3, TX x4, TY y4, Drawing.Color c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            b.AddQuad(x1, y1, x2, y2, x3, y3, x4, y4, c, c, c, c, name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddQuads(IDrawingBuilder{Point}, V3[], IColor[], Name, bool)"/>
        public static void AddQuads<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // One colour goes to every vertex. The vertex count is passed through as given, so
            // grouping into quads is left to the builder.
            var v = MakePoints(x, y, c);
            b.AddQuads(v, name, commit);
        }

        /// <inheritdoc cref="IDrawingBuilderExtensions.AddQuads(IDrawingBuilder{Point}, V3[], IColor[], Name, bool)"/>
        public static void AddQuads<TX, TY>(this IDrawingBuilder<Point2<TX, TY>, V2<TX, TY>> b, TX[] x, TY[] y, IColor[] c, Name name = null, bool commit = true) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Spreads the colours so each vertex of every quad gets one, with x.Length as the
            // target count. c is reassigned here, so the caller's array is never modified by this
            // overload.
            c = c.Quadplicate(x.Length);
            var v = MakePoints(x, y, c);
            b.AddQuads(v, name, commit);
        }
        #endregion
        #region Make Shape2s

        #region Make Points2
        /// <summary> Converts a list of verts and colors into a list of points. </summary>
        public static Point2<TX, TY>[] MakePoints<TX, TY>(V2<TX, TY>[] xy, IColor c) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Repeats the single colour once per vertex so the per-vertex overload can be reused.
            // Every entry holds the same reference. An empty xy gives an empty result.
            var cs = new IColor[xy.Length];
            for (int i = 0; i < xy.Length; i++)
                cs[i] = c;
            return MakePoints(xy, cs);
        }
        /// <summary> Converts a list of verts and colors into a list of points. </summary>
        public static Point2<TX, TY>[] MakePoints<TX, TY>(V2<TX, TY>[] xy, IColor[] c) where TX : IReal<TX> where TY : IReal<TY>
        {
            var v = new Point2<TX, TY>[xy.Length];
            for (int i = 0; i < xy.Length; i++)
            {
                // Indexes c by the vertex position, so c must have at least xy.Length entries or
                // this throws IndexOutOfRangeException. Extra colours past xy.Length are ignored.
                // With 4 vertices and 3 colours, the fourth vertex fails.
                v[i] = new Point2<TX, TY>(xy[i], c[i]);
            }
            return v;
        }
        /// <summary> Converts a list of verts and colors into a list of points. </summary>
        public static Point2<TX, TY>[] MakePoints<TX, TY>(TX[] x, TY[] y, IColor[] c) where TX : IReal<TX> where TY : IReal<TY>
        {
            // Builds the vectors first, so a length mismatch between x and y throws before the
            // colours are read.
            var xy = MakeVectors(x, y);
            return MakePoints(xy, c);
        }
        /// <summary> Converts a list of verts and a single color into a list of points. </summary>
        public static Point2<TX, TY>[] MakePoints<TX, TY>(TX[] x, TY[] y, IColor c) where TX : IReal<TX> where TY : IReal<TY>
        {
            var xy = MakeVectors(x, y);
            return MakePoints(xy, c);
        }
        /// <summary> Converts an array of verts into an array of vectors.</summary> 
        private static V2<TX, TY>[] MakeVectors<TX, TY>(TX[] x, TY[] y) where TX : IReal<TX> where TY : IReal<TY>
        {
            // x and y are paired by index, so unequal lengths have no meaning and throw before any
            // allocation. With x of length 3 and y of length 2, nothing is added to the builder.
            // Every overload that takes separate x and y arrays passes through here.
            if (x.Length != y.Length) throw new Exception($"Could not make points because X and Y are not the same length.");
            var xy = new V2<TX, TY>[x.Length];
            for (int i = 0; i < x.Length; i++)
                xy[i] = new V2<TX, TY>(x[i], y[i]);
            return xy;
        }
        #endregion
        #endregion
    }
}
