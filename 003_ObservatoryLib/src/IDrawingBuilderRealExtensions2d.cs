/*
 * Converts plain double coordinates, Vector2d values and three forms of color (a double, an
 * ObservatoryLib.Drawing.Color or an IColor) into the Point2<Real, Real> and V2<Real, Real> types
 * that a two-dimensional drawing builder takes. It covers points, lines, connected lines, loops,
 * boxes, triangles and quads, plus position updates by name. Most overloads do one conversion and
 * then call a sibling, so calls run down a chain: a double or Color is wrapped in RealColor, and a
 * Vector2d is split into X and Y. The IColor overload at the end of each chain builds the Point2
 * values and hands them to the builder. Size, width, name and commit arguments pass through each
 * step unchanged, so the builder alone decides what they mean.
 */
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Every method extends the same closed builder type, so all of them show up directly on such a
    /// builder. C# overload resolution picks among them by the static types of the coordinate and
    /// color arguments, which is why a double color and an IColor color take different paths even
    /// for the same shape.
    /// </summary>
    public static class IDrawingBuilderRealExtensions2d
    {
        /// <summary>
        /// Builds one Point2 from the raw coordinates and color and passes it to the builder's
        /// point-taking AddPoint. The IColor, double and Color variants that follow differ only in
        /// which Point2 constructor receives the color.
        /// </summary>
        public static void AddPoint(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x, double y, IColor c, double? size = null, Name name = null, bool commit = true)
        {
            b.AddPoint(new Point2<Real, Real>(x, y, c), size, name, commit);
        }

        /// <summary>
        /// The double color goes straight into the Point2 constructor rather than through
        /// RealColor, unlike the Vector2d overloads further down, so turning the number into a
        /// color is left to Point2 here.
        /// </summary>
        public static void AddPoint(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x, double y, double c, double? size = null, Name name = null, bool commit = true)
        {
            b.AddPoint(new Point2<Real, Real>(x, y, c), size, name, commit);
        }

        public static void AddPoint(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x, double y, ObservatoryLib.Drawing.Color c, double? size = null, Name name = null, bool commit = true)
        {
            b.AddPoint(new Point2<Real, Real>(x, y, c), size, name, commit);
        }

        /// <summary>
        /// End of the Vector2d point chain: the two overloads after this one wrap their color in
        /// RealColor and call this one. Here X and Y are read from the vector into a new Point2
        /// that carries the color unchanged.
        /// </summary>
        public static void AddPoint(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v, IColor c, double? size = null, Name name = null, bool commit = true)
        {
            b.AddPoint(new Point2<Real, Real>(v.X, v.Y, c), size, name, commit);
        }

        /// <summary>
        /// Example: AddPoint(v, 0.5) builds new RealColor(0.5) and calls the IColor overload above
        /// with the same size, name and commit values.
        /// </summary>
        public static void AddPoint(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v, double c, double? size = null, Name name = null, bool commit = true)
        {
            b.AddPoint(v, new RealColor(c), size, name, commit);
        }

        public static void AddPoint(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v, ObservatoryLib.Drawing.Color c, double? size = null, Name name = null, bool commit = true)
        {
            b.AddPoint(v, new RealColor(c), size, name, commit);
        }

        /// <summary>
        /// Each coordinate array becomes a new Real array through Select and ToArray, and the call
        /// moves on to the Real-array overload with the color untouched. A null x or y makes Select
        /// throw ArgumentNullException before the builder sees anything. Lengths are not compared
        /// here, so matching the counts of x, y and sizes is left to that overload.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, sizes, name, commit);
        }

        /// <summary>
        /// Wraps the Color once in RealColor and calls the IColor overload above, so a single
        /// RealColor instance is passed for all the points.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, ObservatoryLib.Drawing.Color c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(x, y, new RealColor(c), sizes, name, commit);
        }

        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, double c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(x, y, new RealColor(c), sizes, name, commit);
        }

        /// <summary>
        /// Per-point colors travel as an array next to the converted coordinates. No length check
        /// happens at this level, so pairing x[i] and y[i] with c[i] depends on the receiving
        /// overload.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor[] c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, sizes, name, commit);
        }

        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, ObservatoryLib.Drawing.Color[] c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, sizes, name, commit);
        }

        /// <summary>
        /// Unlike the single-double overload, the double color array is not wrapped here; it is
        /// forwarded as it is, next to the Real coordinates.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, double[] c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, sizes, name, commit);
        }

        /// <summary>
        /// Builds one Point2 per vector, all holding the same color reference, then hands the whole
        /// array to the builder in one call. An empty v gives an empty array that is still
        /// forwarded; a null v throws NullReferenceException at v.Length.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            var pts = new Point2<Real, Real>[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                pts[i] = new Point2<Real, Real>(v[i].X, v[i].Y, c);
            }
            b.AddPoints(pts, sizes, name, commit);
        }

        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, double c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(v, new RealColor(c), sizes, name, commit);
        }

        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, ObservatoryLib.Drawing.Color c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(v, new RealColor(c), sizes, name, commit);
        }

        /// <summary>
        /// Color i goes with vector i, so c must have at least v.Length entries or the loop throws
        /// IndexOutOfRangeException partway through; extra colors are ignored. Example: three
        /// vectors with colors {r, g, b} give the points (v0, r), (v1, g) and (v2, b).
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor[] c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            var pts = new Point2<Real, Real>[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                pts[i] = new Point2<Real, Real>(v[i].X, v[i].Y, c[i]);
            }
            b.AddPoints(pts, sizes, name, commit);
        }

        /// <summary>
        /// Converts the numeric colors with ToObsColors and calls a per-point overload with the
        /// result, which must line up with v index by index.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, double[] c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(v, c.ToObsColors(), sizes, name, commit);
        }

        /// <summary>
        /// Same path as the double-array overload just above: ToObsColors first, then the per-point
        /// call.
        /// </summary>
        public static void AddPoints(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, ObservatoryLib.Drawing.Color[] c, double?[] sizes = null, Name name = null, bool commit = true)
        {
            b.AddPoints(v, c.ToObsColors(), sizes, name, commit);
        }

        /// <summary>
        /// Wraps each of the four coordinates in Real and forwards to the Real-typed AddLine,
        /// keeping width before name.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x1, double y1, double x2, double y2, IColor c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(new Real(x1), new Real(y1), new Real(x2), new Real(y2), c, width, name, commit);
        }

        /// <summary>
        /// In this double-color overload name comes before width, unlike its neighbours, so
        /// positional callers must pass them in that order. The call below keeps the same order;
        /// named arguments avoid mixing the two up.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x1, double y1, double x2, double y2, double c, Name name = null, double? width = null, bool commit = true)
        {
            b.AddLine(new Real(x1), new Real(y1), new Real(x2), new Real(y2), c, name, width, commit);
        }

        /// <summary>
        /// Same as the IColor version except that the Color is passed on as it is to the Real-typed
        /// overload, without a RealColor wrapper.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x1, double y1, double x2, double y2, ObservatoryLib.Drawing.Color c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(new Real(x1), new Real(y1), new Real(x2), new Real(y2), c, width, name, commit);
        }

        /// <summary>
        /// The two colors follow the coordinates in the same order, c1 with the first point and c2
        /// with the second, into the Real-typed two-color overload.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x1, double y1, double x2, double y2, IColor c1, IColor c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(new Real(x1), new Real(y1), new Real(x2), new Real(y2), c1, c2, width, name, commit);
        }

        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x1, double y1, double x2, double y2, double c1, double c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(new Real(x1), new Real(y1), new Real(x2), new Real(y2), c1, c2, width, name, commit);
        }

        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double x1, double y1, double x2, double y2, ObservatoryLib.Drawing.Color c1, ObservatoryLib.Drawing.Color c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(new Real(x1), new Real(y1), new Real(x2), new Real(y2), c1, c2, width, name, commit);
        }

        /// <summary>
        /// A single color is passed as both endpoint colors, so this uses the two-color Vector2d
        /// overload with c at each end.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, IColor c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(p1, p2, c, c, width, name, commit);
        }

        /// <summary>
        /// Takes name before width, like the double-coordinate version above. The call below puts
        /// them back in the width-then-name order of the IColor overload.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, double c, Name name = null, double? width = null, bool commit = true)
        {
            b.AddLine(p1, p2, new RealColor(c), width, name, commit);
        }

        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, ObservatoryLib.Drawing.Color c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(p1, p2, new RealColor(c), width, name, commit);
        }

        /// <summary>
        /// End of the Vector2d line chain: builds one Point2 per endpoint, pairing p1 with c1 and
        /// p2 with c2, and calls the builder's AddLine that takes two points.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, IColor c1, IColor c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(new Point2<Real, Real>(p1.X, p1.Y, c1), new Point2<Real, Real>(p2.X, p2.Y, c2), width, name, commit);
        }

        /// <summary>
        /// Example: AddLine(a, b, 0.0, 1.0) gives RealColor(0.0) at a and RealColor(1.0) at b
        /// through the overload above.
        /// </summary>
        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, double c1, double c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(p1, p2, new RealColor(c1), new RealColor(c2), width, name, commit);
        }

        public static void AddLine(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, ObservatoryLib.Drawing.Color c1, ObservatoryLib.Drawing.Color c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLine(p1, p2, new RealColor(c1), new RealColor(c2), width, name, commit);
        }

        /// <summary>
        /// p1 holds the start of each line and p2 the end, index by index. Both arrays go through
        /// ForObs with the same color before reaching the builder's AddLines, which is left to pair
        /// p1[i] with p2[i] and to deal with unequal lengths.
        /// </summary>
        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, IColor color, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(color), p2.ForObs(color), width, name, commit);
        }

        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, ObservatoryLib.Drawing.Color color, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(color), p2.ForObs(color), width, name, commit);
        }

        /// <summary>
        /// name comes before width here as well. color.ToObsColor() is called once for each
        /// endpoint array rather than once in total.
        /// </summary>
        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, double color, Name name = null, double? width = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(color.ToObsColor()), p2.ForObs(color.ToObsColor()), width, name, commit);
        }

        /// <summary>
        /// Both endpoint arrays are built from the same color array with the same argument 1, so
        /// the start and end of each line get whatever color ForObs picks for that position.
        /// </summary>
        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, IColor[] colors, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(colors, 1), p2.ForObs(colors, 1), width, name, commit);
        }

        /// <summary>
        /// Converts the colors once into c and shares that result between both endpoint arrays.
        /// </summary>
        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, ObservatoryLib.Drawing.Color[] colors, double? width = null, Name name = null, bool commit = true)
        {
            var c = colors.ToObsColors();
            b.AddLines(p1.ForObs(c, 1), p2.ForObs(c, 1), width, name, commit);
        }

        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, double[] colors, double? width = null, Name name = null, bool commit = true)
        {
            var c = colors.ToObsColors();
            b.AddLines(p1.ForObs(c, 1), p2.ForObs(c, 1), width, name, commit);
        }

        /// <summary>
        /// Separate arrays let start and end colors differ for each line: colors1 goes with p1 and
        /// colors2 with p2.
        /// </summary>
        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, IColor[] colors1, IColor[] colors2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(colors1, 1), p2.ForObs(colors2, 1), width, name, commit);
        }

        /// <summary>
        /// One color for every start point and another for every end point, so every line gets the
        /// same pair of end colors.
        /// </summary>
        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, double c1, double c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(c1), p2.ForObs(c2), width, name, commit);
        }

        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, ObservatoryLib.Drawing.Color c1, ObservatoryLib.Drawing.Color c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(c1), p2.ForObs(c2), width, name, commit);
        }

        public static void AddLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p1, Vector2d[] p2, IColor c1, IColor c2, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLines(p1.ForObs(c1), p2.ForObs(c2), width, name, commit);
        }

        /// <summary>
        /// Same pattern as AddPoints: the coordinates become Real arrays and the color array passes
        /// through to the Real-array overload unchanged.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, double[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, ObservatoryLib.Drawing.Color[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        /// <summary>
        /// Single-color form; the IColor reaches the Real-array overload untouched.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, double c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, ObservatoryLib.Drawing.Color c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        /// <summary>
        /// Builds the Point2 values in input order, so the points reach the builder in the same
        /// order as v. An empty or one-element v is still forwarded, and what that draws is up to
        /// the builder.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor c, double? width = null, Name name = null, bool commit = true)
        {
            var pts = new Point2<Real, Real>[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                pts[i] = new Point2<Real, Real>(v[i].X, v[i].Y, c);
            }
            b.AddLinesConnected(pts, width, name, commit);
        }

        /// <summary>
        /// Wraps the number in RealColor and calls the IColor overload above.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p, double c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(p, new RealColor(c), width, name, commit);
        }

        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p, ObservatoryLib.Drawing.Color c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(p, new RealColor(c), width, name, commit);
        }

        /// <summary>
        /// c[i] colors vertex i. If c is shorter than v, the loop throws IndexOutOfRangeException
        /// before anything reaches the builder.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor[] c, double? width = null, Name name = null, bool commit = true)
        {
            var pts = new Point2<Real, Real>[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                pts[i] = new Point2<Real, Real>(v[i].X, v[i].Y, c[i]);
            }
            b.AddLinesConnected(pts, width, name, commit);
        }

        /// <summary>
        /// Each number becomes its own RealColor through Select, and the per-vertex IColor overload
        /// then builds the points. A null c throws from Select.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p, double[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(p, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);
        }

        /// <summary>
        /// Each Color is wrapped in its own RealColor, just as the double-array version above does.
        /// </summary>
        public static void AddLinesConnected(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] p, ObservatoryLib.Drawing.Color[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLinesConnected(p, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);
        }

        /// <summary>
        /// Converts the coordinates the same way as AddLinesConnected; the Real-array AddLineLoop
        /// gets everything else as given.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, double[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, ObservatoryLib.Drawing.Color[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        /// <summary>
        /// Single-color form of the double-array loop; only the coordinates are converted.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, double c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, ObservatoryLib.Drawing.Color c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), c, width, name, commit);
        }

        /// <summary>
        /// Follows the connected-lines loop step for step but ends in the builder's AddLineLoop, so
        /// the two differ only in that final call.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor c, double? width = null, Name name = null, bool commit = true)
        {
            var pts = new Point2<Real, Real>[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                pts[i] = new Point2<Real, Real>(v[i].X, v[i].Y, c);
            }
            b.AddLineLoop(pts, width, name, commit);
        }

        /// <summary>
        /// Wraps the number in RealColor and calls the IColor loop overload above.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, double c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(v, new RealColor(c), width, name, commit);
        }

        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, ObservatoryLib.Drawing.Color c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(v, new RealColor(c), width, name, commit);
        }

        /// <summary>
        /// Vertex i takes c[i]; a color array shorter than v throws IndexOutOfRangeException inside
        /// the loop.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor[] c, double? width = null, Name name = null, bool commit = true)
        {
            var pts = new Point2<Real, Real>[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                pts[i] = new Point2<Real, Real>(v[i].X, v[i].Y, c[i]);
            }
            b.AddLineLoop(pts, width, name, commit);
        }

        /// <summary>
        /// Each number becomes its own RealColor through Select, and the per-vertex overload above
        /// then builds the loop.
        /// </summary>
        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, double[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(v, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);
        }

        public static void AddLineLoop(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, ObservatoryLib.Drawing.Color[] c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineLoop(v, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);
        }

        /// <summary>
        /// One color repeated for all four corners and sent through the four-color Vector2d
        /// overload.
        /// </summary>
        public static void AddLineBox(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4, IColor c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineBox(p1, p2, p3, p4, c, c, c, c, width, name, commit);
        }

        public static void AddLineBox(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4, double c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineBox(p1, p2, p3, p4, new RealColor(c), width, name, commit);
        }

        public static void AddLineBox(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4, ObservatoryLib.Drawing.Color c, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineBox(p1, p2, p3, p4, new RealColor(c), width, name, commit);
        }

        /// <summary>
        /// Example: corners given the colors 0, 0, 1, 1 become four RealColor values in the same
        /// order as p1 to p4.
        /// </summary>
        public static void AddLineBox(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4, double c1, double c2, double c3, double c4, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineBox(p1, p2, p3, p4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), width, name, commit);
        }

        public static void AddLineBox(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4, ObservatoryLib.Drawing.Color c1, ObservatoryLib.Drawing.Color c2, ObservatoryLib.Drawing.Color c3, ObservatoryLib.Drawing.Color c4, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineBox(p1, p2, p3, p4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), width, name, commit);
        }

        /// <summary>
        /// Pairs p1 with c1 through p4 with c4 and passes the corners to the builder in that order.
        /// Nothing here sorts the corners or checks their shape, so the order the caller gives is
        /// the order the builder gets.
        /// </summary>
        public static void AddLineBox(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d p1, Vector2d p2, Vector2d p3, Vector2d p4, IColor c1, IColor c2, IColor c3, IColor c4, double? width = null, Name name = null, bool commit = true)
        {
            b.AddLineBox(new Point2<Real, Real>(p1.X, p1.Y, c1), new Point2<Real, Real>(p2.X, p2.Y, c2), new Point2<Real, Real>(p3.X, p3.Y, c3), new Point2<Real, Real>(p4.X, p4.Y, c4), width, name, commit);
        }

        /// <summary>
        /// Converts the double color with ToObsColor and calls the IColor version below.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, double c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
        {
            b.AddPointsAndLines(x, y, c.ToObsColor(), pSize, width, name, commit);
        }

        /// <summary>
        /// Same as the double version: ToObsColor, then the IColor overload.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, ObservatoryLib.Drawing.Color c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
        {
            b.AddPointsAndLines(x, y, c.ToObsColor(), pSize, width, name, commit);
        }

        /// <summary>
        /// Draws markers and a connecting line over the same coordinates, points first and then
        /// lines. Both calls get the same name and commit flag, so whatever those mean to the
        /// builder applies to both calls.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
        {
            // When pSize is null, size stays null and AddPoints gets the same null it would get by
            // default.
            var size = pSize == null ? null : ObsMath.ToSizes(x, pSize.Value); //if the user provides an initial point size, construct an array of that same point size

            // The points request comes before the lines request; with commit true the builder
            // receives two separate requests in that order.
            b.AddPoints(x, y, c, size, name, commit);
            b.AddLinesConnected(x, y, c, width, name, commit);
        }

        /// <summary>
        /// Converts the double color with ToObsColor and calls the IColor vector version below.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] xy, double c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
        {
            b.AddPointsAndLines(xy, c.ToObsColor(), pSize, width, name, commit);
        }

        public static void AddPointsAndLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] xy, ObservatoryLib.Drawing.Color c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
        {
            b.AddPointsAndLines(xy, c.ToObsColor(), pSize, width, name, commit);
        }

        /// <summary>
        /// Same two-step drawing for vectors: sizes come from ToSizes over xy, then AddPoints and
        /// AddLinesConnected run with the same name and commit.
        /// </summary>
        public static void AddPointsAndLines(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] xy, IColor c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
        {
            var size = pSize == null ? null : ObsMath.ToSizes<Vector2d>(xy, pSize.Value); //if the user provides an initial point size, construct an array of that same point size

            b.AddPoints(xy, c, size, name, commit);
            b.AddLinesConnected(xy, c, width, name, commit);
        }

        /// <summary>
        /// Builds three Point2 vertices, vi paired with ci, and passes them to the builder's
        /// AddTri.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, IColor c1, IColor c2, IColor c3, Name name = null, bool commit = true)
        {
            b.AddTri(new Point2<Real, Real>(v1.X, v1.Y, c1), new Point2<Real, Real>(v2.X, v2.Y, c2), new Point2<Real, Real>(v3.X, v3.Y, c3), name, commit);
        }

        /// <summary>
        /// Each number gets its own RealColor before the vertices are built by the IColor overload
        /// above.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, double c1, double c2, double c3, Name name = null, bool commit = true)
        {
            b.AddTri(v1, v2, v3, new RealColor(c1), new RealColor(c2), new RealColor(c3), name, commit);
        }

        public static void AddTri(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, ObservatoryLib.Drawing.Color c1, ObservatoryLib.Drawing.Color c2, ObservatoryLib.Drawing.Color c3, Name name = null, bool commit = true)
        {
            b.AddTri(v1, v2, v3, new RealColor(c1), new RealColor(c2), new RealColor(c3), name, commit);
        }

        public static void AddTri(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, IColor c, Name name = null, bool commit = true)
        {
            b.AddTri(v1, v2, v3, c, c, c, name, commit);
        }

        /// <summary>
        /// Repeats c for all three vertices and goes through the three-double overload, which wraps
        /// each copy in its own RealColor. The vertices therefore hold three separate RealColor
        /// objects of equal value.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, double c, Name name = null, bool commit = true)
        {
            b.AddTri(v1, v2, v3, c, c, c, name, commit);
        }

        /// <summary>
        /// Same as the double version: the Color is repeated three times and each copy is wrapped
        /// separately further down.
        /// </summary>
        public static void AddTri(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, ObservatoryLib.Drawing.Color c, Name name = null, bool commit = true)
        {
            b.AddTri(v1, v2, v3, c, c, c, name, commit);
        }

        /// <summary>
        /// x and y go through ForObs before reaching the builder-side AddTris with the shared
        /// color; how vertices group into triangles is decided there.
        /// </summary>
        public static void AddTris(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor c, Name name = null, bool commit = true)
        {
            b.AddTris(x.ForObs(), y.ForObs(), c, name, commit);
        }

        public static void AddTris(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor[] c, Name name = null, bool commit = true)
        {
            b.AddTris(x.ForObs(), y.ForObs(), c, name, commit);
        }

        /// <summary>
        /// Every converted vertex is built by ForObs with the same color before the builder gets
        /// the array.
        /// </summary>
        public static void AddTris(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor c, Name name = null, bool commit = true)
        {
            b.AddTris(v.ForObs(c), name, commit);
        }

        /// <summary>
        /// ForObs gets the color array with 3 here, where AddLines passes 1 and AddQuads passes 4.
        /// </summary>
        public static void AddTris(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor[] c, Name name = null, bool commit = true)
        {
            b.AddTris(v.ForObs(c, 3), name, commit);
        }

        /// <summary>
        /// Builds four Point2 corners, vi with ci, and passes them in order to the builder's
        /// AddQuad.
        /// </summary>
        public static void AddQuad(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, Vector2d v4, IColor c1, IColor c2, IColor c3, IColor c4, Name name = null, bool commit = true)
        {
            b.AddQuad(new Point2<Real, Real>(v1.X, v1.Y, c1), new Point2<Real, Real>(v2.X, v2.Y, c2), new Point2<Real, Real>(v3.X, v3.Y, c3), new Point2<Real, Real>(v4.X, v4.Y, c4), name, commit);
        }

        /// <summary>
        /// Each number gets its own RealColor, then the IColor overload above builds the corners.
        /// </summary>
        public static void AddQuad(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, Vector2d v4, double c1, double c2, double c3, double c4, Name name = null, bool commit = true)
        {
            b.AddQuad(v1, v2, v3, v4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);
        }

        public static void AddQuad(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, Vector2d v4, ObservatoryLib.Drawing.Color c1, ObservatoryLib.Drawing.Color c2, ObservatoryLib.Drawing.Color c3, ObservatoryLib.Drawing.Color c4, Name name = null, bool commit = true)
        {
            b.AddQuad(v1, v2, v3, v4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);
        }

        public static void AddQuad(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, Vector2d v4, IColor c, Name name = null, bool commit = true)
        {
            b.AddQuad(v1, v2, v3, v4, c, c, c, c, name, commit);
        }

        /// <summary>
        /// c is repeated four times and, through the four-double overload, becomes four separate
        /// RealColor objects.
        /// </summary>
        public static void AddQuad(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, Vector2d v4, double c, Name name = null, bool commit = true)
        {
            b.AddQuad(v1, v2, v3, v4, c, c, c, c, name, commit);
        }

        /// <summary>
        /// Same as the double version: four copies of the Color, each wrapped further down.
        /// </summary>
        public static void AddQuad(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d v1, Vector2d v2, Vector2d v3, Vector2d v4, ObservatoryLib.Drawing.Color c, Name name = null, bool commit = true)
        {
            b.AddQuad(v1, v2, v3, v4, c, c, c, c, name, commit);
        }

        /// <summary>
        /// x and y go through ForObs, and the shared color goes on to the builder-side AddQuads
        /// with them.
        /// </summary>
        public static void AddQuads(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor c, Name name = null, bool commit = true)
        {
            b.AddQuads(x.ForObs(), y.ForObs(), c, name, commit);
        }

        public static void AddQuads(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, double[] x, double[] y, IColor[] c, Name name = null, bool commit = true)
        {
            b.AddQuads(x.ForObs(), y.ForObs(), c, name, commit);
        }

        public static void AddQuads(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor c, Name name = null, bool commit = true)
        {
            b.AddQuads(v.ForObs(c), name, commit);
        }

        /// <summary>
        /// Per-quad colors go through ForObs with 4, the same way the triangle overload uses 3.
        /// </summary>
        public static void AddQuads(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Vector2d[] v, IColor[] c, Name name = null, bool commit = true)
        {
            b.AddQuads(v.ForObs(c, 4), name, commit);
        }

        /// <summary>
        /// Converts the new position to V2&lt;Real, Real&gt; and forwards it with name. No color or
        /// size is passed, so only a position reaches the builder.
        /// </summary>
        public static void UpdatePointPosition(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Name name, Vector2d v1, bool commit = true)
        {
            b.UpdatePointPosition(name, new V2<Real, Real>(v1.X, v1.Y), commit);
        }

        /// <summary>
        /// Both endpoints are converted in order, v1 then v2, the same first-then-second order the
        /// AddLine overloads use.
        /// </summary>
        public static void UpdateLinePosition(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Name name, Vector2d v1, Vector2d v2, bool commit = true)
        {
            b.UpdateLinePosition(name, new V2<Real, Real>(v1.X, v1.Y), new V2<Real, Real>(v2.X, v2.Y), commit);
        }

        /// <summary>
        /// Vertices are converted and forwarded in the order v1, v2, v3, the order AddTri uses when
        /// adding.
        /// </summary>
        public static void UpdateTriPosition(this IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> b, Name name, Vector2d v1, Vector2d v2, Vector2d v3, bool commit = true)
        {
            b.UpdateTriPosition(name, new V2<Real, Real>(v1.X, v1.Y), new V2<Real, Real>(v2.X, v2.Y), new V2<Real, Real>(v3.X, v3.Y), commit);
        }
    }
}
