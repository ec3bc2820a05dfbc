/*
 * Adds 3D points, lines, line strips, loops, boxes, triangles and quads to a drawing builder whose
 * vertices are Point3<Real, Real, Real> and whose positions are V3<Real, Real, Real>. Callers can
 * pass Vector3d values, separate x/y/z double arrays, and colors given as IColor, double or Color.
 * The convenience overloads first turn double and Color colors into RealColor (or use
 * ToObsColor/ToObsColors) and turn double coordinates into Real. They then fall through to a few
 * overloads that build Point3 values and hand them to the builder's own Point3-based calls. The
 * name and commit arguments are passed along as given, and the Update methods change only the
 * position of an item already added under that name.
 */
using ObservatoryLib.Drawing;
using System;
using System.Linq;

#nullable enable
namespace ObservatoryLib;

/// <summary>
/// Every method extends the same builder type, so a new overload must not clash in its parameter
/// types with an existing one. Watch the few overloads that take name before width: callers who
/// pass these arguments by position must follow each overload's own order.
/// </summary>
public static class IDrawingBuilderRealExtensions3d
{
    /// <summary>
    /// Base single-point case. It copies the vector's X, Y and Z into a new Point3 that carries
    /// color c, and forwards size, name and commit unchanged to the Point3 overload of AddPoint.
    /// </summary>
    public static void AddPoint(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v, IColor c, double? size, Name? name = null, bool commit = true)
        => b.AddPoint(new Point3<Real, Real, Real>(v.X, v.Y, v.Z, c), size, name, commit);

    /// <summary>
    /// A scalar color is wrapped in a RealColor and passed on with the same vector, size, name and
    /// commit. The Point3 is built by the IColor overload above.
    /// </summary>
    public static void AddPoint(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v, double c,
        double? size, Name? name = null, bool commit = true)
        => b.AddPoint(v, new RealColor(c), size, name, commit);

    /// <summary>
    /// Same route as the scalar version, but the RealColor is built from a Color.
    /// </summary>
    public static void AddPoint(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v, Color c,
        double? size, Name? name = null, bool commit = true)
        => b.AddPoint(v, new RealColor(c), size, name, commit);

    /// <summary>
    /// Uniform-color batch. Every point gets the same color instance c. An empty v yields an empty
    /// array, which is still forwarded. Sizes are not checked against v here, so any length rule
    /// for them belongs to the Point3[] overload.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d[] v, IColor c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
    {
        // The output array has the same length as v and is filled in index order, so points[i]
        // always matches v[i].
        Point3<Real, Real, Real>[] points = new Point3<Real, Real, Real>[v.Length];
        for (int i = 0; i < v.Length; i++)
            points[i] = new Point3<Real, Real, Real>(v[i].X, v[i].Y, v[i].Z, c);

        // The whole batch goes to the builder in one call, with a single name and commit for the
        // group, not one call per point.
        b.AddPoints(points, sizes, name, commit);
    }

    /// <summary>
    /// Wraps the single scalar color once, so the IColor batch overload shares that one RealColor
    /// across all points.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d[] p, double c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(p, new RealColor(c), sizes, name, commit);
    /// <summary>
    /// Same as the scalar batch, but the one RealColor is made from a Color.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d[] p, Color c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(p, new RealColor(c), sizes, name, commit);

    /// <summary>
    /// Per-point colors. c[i] is read for each index of v, so c must have at least v.Length entries
    /// or an IndexOutOfRangeException is thrown partway through the loop. Extra colors beyond
    /// v.Length are ignored.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d[] v, IColor[] c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
    {
        // Allocated at v's length rather than c's, so v alone sets how many points are added.
        Point3<Real, Real, Real>[] points = new Point3<Real, Real, Real>[v.Length];
        for (int i = 0; i < v.Length; i++)
            points[i] = new Point3<Real, Real, Real>(v[i].X, v[i].Y, v[i].Z, c[i]);

        // Like the uniform overload, it forwards the built array in one call with unchanged sizes,
        // name and commit.
        b.AddPoints(points, sizes, name, commit);
    }

    /// <summary>
    /// ToObsColors turns the scalar array into colors before the per-point overload runs. The index
    /// rule against p then applies to that converted array.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d[] p, double[] c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(p, c.ToObsColors(), sizes, name, commit);
    /// <summary>
    /// Same as the scalar-array version, starting from Color values.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d[] p, Color[] c,
        double?[]? sizes = null, Name? name = null, bool commit=true)
        => b.AddPoints(p, c.ToObsColors(), sizes, name, commit);

    /// <summary>
    /// Split-coordinate input. Each of x, y and z is mapped on its own into a new Real[] through
    /// new Real(i), and the three arrays go to the Real[]-based AddPoints overload. This method
    /// does not compare the lengths of x, y and z.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, double[] x, double[] y, double[] z, IColor c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(x.Select(i => new Real(i)).ToArray(),
            y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(), c,
            sizes, name, commit);
    /// <summary>
    /// Only the coordinates are converted here. The scalar color c is passed through, so its
    /// conversion is left to the Real[] overload that takes a double color.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, double[] x, double[] y, double[] z, double c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(x.Select(i => new Real(i)).ToArray(),
            y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(), c,
            sizes, name, commit);

    /// <summary>
    /// Converts the coordinates to Real the same way and passes the Color through unchanged.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, double[] x, double[] y, double[] z, Color c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(x.Select(i => new Real(i)).ToArray(),
            y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(), c,
            sizes, name, commit);

    /// <summary>
    /// The per-point IColor array is forwarded as is, next to the three converted Real arrays.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, double[] x, double[] y, double[] z, IColor[] c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(x.Select(i => new Real(i)).ToArray(),
            y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(), c,
            sizes, name, commit);

    /// <summary>
    /// The Color array is forwarded unconverted. Only the coordinate arrays become Real[].
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, double[] x, double[] y, double[] z, Color[] c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(x.Select(i => new Real(i)).ToArray(),
            y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(), c,
            sizes, name, commit);

    /// <summary>
    /// Three new Real arrays are built, one per axis, and the scalar colors are forwarded
    /// untouched.
    /// </summary>
    public static void AddPoints(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, double[] x, double[] y, double[] z, double[] c,
        double?[]? sizes = null, Name? name = null, bool commit = true)
        => b.AddPoints(x.Select(i => new Real(i)).ToArray(),
            y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(), c,
            sizes, name, commit);

    /// <summary>
    /// Two-color line from six raw doubles. Each coordinate is wrapped in its own Real and sent to
    /// the Real-based AddLine with start color c1 and end color c2.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double x1, double y1, double z1, double x2, double y2, double z2, IColor c1, IColor c2, double? width = null,
        Name? name = null, bool commit = true)
        => b.AddLine(new Real(x1), new Real(y1), new Real(z1), new Real(x2), new Real(y2), new Real(z2), c1, c2, width, name, commit);

    /// <summary>
    /// Same coordinate wrapping. The two scalar colors are forwarded for the Real-based overload to
    /// convert.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double x1, double y1, double z1, double x2, double y2, double z2, double c1, double c2, double? width = null,
        Name? name = null, bool commit = true)
        => b.AddLine(new Real(x1), new Real(y1), new Real(z1), new Real(x2), new Real(y2), new Real(z2), c1, c2, width, name, commit);

    /// <summary>
    /// Same as above, passing the two Color values through.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double x1, double y1, double z1, double x2, double y2, double z2, Color c1, Color c2, double? width = null,
        Name? name = null, bool commit = true)
        => b.AddLine(new Real(x1), new Real(y1), new Real(z1), new Real(x2), new Real(y2), new Real(z2), c1, c2, width, name, commit);

    /// <summary>
    /// Single IColor for the whole line, passed with the six wrapped coordinates.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double x1, double y1, double z1, double x2, double y2, double z2, IColor c, double? width = null,
        Name? name = null, bool commit = true)
        => b.AddLine(new Real(x1), new Real(y1), new Real(z1), new Real(x2), new Real(y2), new Real(z2), c, width, name, commit);

    /// <summary>
    /// This overload takes name before width, and it forwards them in that same order to the
    /// Real-based call with a scalar color. Positional callers must not swap them.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double x1, double y1, double z1, double x2, double y2, double z2, double c, Name? name = null, double? width = null,
        bool commit = true)
        => b.AddLine(new Real(x1), new Real(y1), new Real(z1), new Real(x2), new Real(y2), new Real(z2), c, name, width, commit);

    /// <summary>
    /// Single Color, with width before name as in most overloads.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double x1, double y1, double z1, double x2, double y2, double z2, Color c, double? width = null,
        Name? name = null, bool commit = true)
        => b.AddLine(new Real(x1), new Real(y1), new Real(z1), new Real(x2), new Real(y2), new Real(z2), c, width, name, commit);

    /// <summary>
    /// One color for both ends. The same instance c is passed as both c1 and c2 to the two-color
    /// overload, which builds the endpoints.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d p1, Vector3d p2,
        IColor c, double? width = default, Name? name = null, bool commit = true)
        => b.AddLine(p1, p2, c, c, width, name, commit);

    /// <summary>
    /// Another name-before-width signature. It wraps c in a RealColor and calls the single-IColor
    /// overload, reordering to width then name to match that overload.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d p1, Vector3d p2,
        double c, Name? name = null, double? width = default, bool commit = true)
        => b.AddLine(p1, p2, new RealColor(c), width, name, commit);

    /// <summary>
    /// Wraps the Color in a RealColor and takes the same single-IColor path.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d p1, Vector3d p2,
        Color c, double? width = default, Name? name = null, bool commit = true)
        => b.AddLine(p1, p2, new RealColor(c), width, name, commit);

    /// <summary>
    /// Base two-color Vector3d line. Every single-color Vector3d overload above ends up here with
    /// c1 and c2 being the same object.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d p1, Vector3d p2,
        IColor c1, IColor c2, double? width = default, Name? name = null, bool commit = true)
    {
        // The null check runs before any Point3 is built. A null color for either end throws a
        // plain Exception and nothing is added to the builder.
        if (c1 == null || c2 == null)
            throw new Exception("Supplied color must have a non-null value.");

        // Start and end points each take their own vector's components and their own color, then
        // go to the Point3 pair overload.
        b.AddLine(new Point3<Real, Real, Real>(p1.X, p1.Y, p1.Z, c1), new Point3<Real, Real, Real>(p2.X, p2.Y, p2.Z, c2),
            width, name, commit);
    }

    /// <summary>
    /// Each scalar end color is wrapped in a separate RealColor before the null-checked two-color
    /// overload runs.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d p1, Vector3d p2,
        double c1, double c2, double? width = default, Name? name = null, bool commit = true)
        => b.AddLine(p1, p2, new RealColor(c1), new RealColor(c2),
            width, name, commit);

    /// <summary>
    /// Same as the scalar pair, with each Color wrapped in its own RealColor.
    /// </summary>
    public static void AddLine(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d p1, Vector3d p2,
        Color c1, Color c2, double? width = default, Name? name = null, bool commit = true)
        => b.AddLine(p1, p2, new RealColor(c1), new RealColor(c2),
            width, name, commit);

    /// <summary>
    /// Segment batch. p1 holds the start points and p2 the end points. Both are turned into point
    /// arrays with the same color by ForObs, so the pairing of p1[i] with p2[i] is left to the
    /// called AddLines.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, IColor color, double? width = default, Name? name = null, bool commit = true)
        => b.AddLines(p1.ForObs(color), p2.ForObs(color), width, name, commit);

    /// <summary>
    /// Same as the IColor batch, giving ForObs a Color for both ends.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, Color color, double? width = default, Name? name = null, bool commit = true)
        => b.AddLines(p1.ForObs(color), p2.ForObs(color), width, name, commit);

    /// <summary>
    /// Name comes before width here. ToObsColor is called once for the start array and once for the
    /// end array, so the two sides get separately made colors from the same scalar.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, double color, Name? name = null, double? width = default, bool commit = true)
        => b.AddLines(p1.ForObs(color.ToObsColor()), p2.ForObs(color.ToObsColor()), width, name, commit);

    /// <summary>
    /// The same colors array is given to both the start and end conversions, so start and end use
    /// the same list.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, IColor[] colors, double? width = default, Name? name = null, bool commit = true)
        => b.AddLines(p1.ForObs(colors), p2.ForObs(colors), width, name, commit);

    /// <summary>
    /// The Color array is converted only once, into l. Both ends then read the same converted list
    /// rather than two separate conversions.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, Color[] colors, double? width = default, Name? name = null, bool commit = true)
    { var l = colors.ToObsColors(); b.AddLines(p1.ForObs(l), p2.ForObs(l), width, name, commit); }

    /// <summary>
    /// Same single conversion as the Color-array overload, starting from scalars.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, double[] colors, double? width = default, Name? name = null, bool commit = true)
    { var l = colors.ToObsColors(); b.AddLines(p1.ForObs(l), p2.ForObs(l), width, name, commit); }

    /// <summary>
    /// Separate color lists for the start array (colors1) and the end array (colors2).
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, IColor[] colors1, IColor[] colors2, double? width = default,
        Name? name = null, bool commit = true)
        =>b.AddLines(p1.ForObs(colors1), p2.ForObs(colors2), width, name, commit);

    /// <summary>
    /// One scalar color for every start point and another for every end point, each handed to
    /// ForObs as given.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, double c1, double c2, double? width = default, Name? name = null, 
        bool commit = true)
        => b.AddLines(p1.ForObs(c1), p2.ForObs(c2), width, name, commit);

    /// <summary>
    /// Same split between start and end colors, with Color values.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, Color c1, Color c2, double? width = default, Name? name = null,
        bool commit = true)
        => b.AddLines(p1.ForObs(c1), p2.ForObs(c2), width, name, commit);

    /// <summary>
    /// Same split between start and end colors, with IColor values.
    /// </summary>
    public static void AddLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p1, Vector3d[] p2, IColor c1, IColor c2, double? width = default, Name? name = null,
        bool commit = true)
        => b.AddLines(p1.ForObs(c1), p2.ForObs(c2), width, name, commit);

    /// <summary>
    /// Connected strip from split coordinates. x, y and z each become a new Real[], and the
    /// per-vertex IColor array is forwarded with them. No length checks are made at this level.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// Same Real conversion for the coordinates. The scalar color array is passed on as is.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, double[] c, double? width = default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// Same Real conversion for the coordinates. The Color array is passed on as is.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, Color[] c, double? width = default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// One IColor for the whole strip, forwarded with the converted coordinates.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor c, double? width = default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// One scalar color for the strip. Its conversion is left to the Real[] overload it calls.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, double c, double? width = default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// One Color for the strip, forwarded unchanged with the converted coordinates.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, Color c, double? width = default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// Builds one Point3 per vector, all sharing color c, and forwards them in input order. That
    /// order is the order in which the strip's vertices are given to the builder.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor c, double? width =  default, Name? name = null,
        bool commit = true)
    {
        // Sized from v so the point array follows the input exactly. An empty v produces an empty
        // strip request.
        Point3<Real, Real, Real>[] pts3 = new Point3<Real, Real, Real>[v.Length];
        for (int i = 0; i < v.Length; i++)
            pts3[i] = new Point3<Real, Real, Real>(v[i].X, v[i].Y, v[i].Z, c);

        // The whole vertex array goes out in one call, so the strip is added as a single item
        // under name.
        b.AddLinesConnected(pts3, width, name, commit);
    }

    /// <summary>
    /// Wraps c in a RealColor and reuses the uniform IColor strip overload.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p, double c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(p, new RealColor(c), width, name, commit);

    /// <summary>
    /// Same reuse of the uniform IColor strip overload, with the RealColor made from a Color.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p, Color c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(p, new RealColor(c), width, name, commit);

    /// <summary>
    /// Per-vertex colors. c[i] is read for each vector, so c needs at least v.Length entries or an
    /// IndexOutOfRangeException is thrown. Extra entries are ignored.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor[] c, double? width =  default, Name? name = null,
        bool commit = true)
    {
        // Allocated at v's length rather than c's, so the vector count decides how many vertices
        // the strip has.
        Point3<Real, Real, Real>[] pts3 = new Point3<Real, Real, Real>[v.Length];
        for (int i = 0; i < v.Length; i++)
            pts3[i] = new Point3<Real, Real, Real>(v[i].X, v[i].Y, v[i].Z, c[i]);

        // Forwarded as a single strip, the same as the uniform-color version.
        b.AddLinesConnected(pts3, width, name, commit);
    }

    /// <summary>
    /// Each scalar becomes its own RealColor in a new array, which then follows the per-vertex
    /// index rule against p.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p, double[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(p, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);

    /// <summary>
    /// Each Color becomes its own RealColor, one for each vertex.
    /// </summary>
    public static void AddLinesConnected(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] p, Color[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLinesConnected(p, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);

    /// <summary>
    /// Closed-loop variant of the strip overloads. The coordinate arrays are turned into Real[] and
    /// the per-vertex IColor array is passed on.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// Same Real conversion for the coordinates. The scalar color array goes through unchanged.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, double[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// Same Real conversion for the coordinates. The Color array goes through unchanged.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, Color[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// One IColor for the whole loop, with the coordinates converted to Real.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// One scalar color for the loop. Only the coordinates are converted here.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, double c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// One Color for the loop. Only the coordinates are converted here.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, Color c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(x.Select(i => new Real(i)).ToArray(), y.Select(i => new Real(i)).ToArray(), z.Select(i => new Real(i)).ToArray(),
            c, width, name, commit);

    /// <summary>
    /// Builds the loop's vertices in input order, all with color c. Closing the loop is left to the
    /// Point3[] AddLineLoop overload.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor c, double? width =  default, Name? name = null,
        bool commit = true)
    {
        // Sized from v, so the loop has exactly v.Length vertices given in the caller's order.
        Point3<Real, Real, Real>[] pts3 = new Point3<Real, Real, Real>[v.Length];
        for (int i = 0; i < v.Length; i++)
            pts3[i] = new Point3<Real, Real, Real>(v[i].X, v[i].Y, v[i].Z, c);

        // Sent as a single loop item in one call.
        b.AddLineLoop(pts3, width, name, commit);
    }

    /// <summary>
    /// Wraps the scalar once and uses the uniform IColor loop overload.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, double c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(v, new RealColor(c), width, name, commit);

    /// <summary>
    /// Wraps the Color once and uses the uniform IColor loop overload.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, Color c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(v, new RealColor(c), width, name, commit);

    /// <summary>
    /// Per-vertex loop colors. c needs at least v.Length entries, because c[i] is indexed for each
    /// vector.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor[] c, double? width =  default, Name? name = null,
        bool commit = true)
    {
        // The length comes from v, so any extra colors are never read.
        Point3<Real, Real, Real>[] pts3 = new Point3<Real, Real, Real>[v.Length];
        for (int i = 0; i < v.Length; i++)
            pts3[i] = new Point3<Real, Real, Real>(v[i].X, v[i].Y, v[i].Z, c[i]);

        // Forwarded as a single loop, the same as the uniform-color path.
        b.AddLineLoop(pts3, width, name, commit);
    }

    /// <summary>
    /// Makes one RealColor per scalar, then follows the per-vertex rules above.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, double[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(v, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);

    /// <summary>
    /// Makes one RealColor per Color, then follows the per-vertex rules above.
    /// </summary>
    public static void AddLineLoop(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, Color[] c, double? width =  default, Name? name = null,
        bool commit = true)
        => b.AddLineLoop(v, c.Select(i => new RealColor(i)).ToArray(), width, name, commit);

    /// <summary>
    /// Four-corner box with one color. The same instance c goes to all four corners through the
    /// four-color overload.
    /// </summary>
    public static void AddLineBox(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4, IColor c, double? width = default,
        Name? name = null, bool commit = true) 
        => b.AddLineBox(p1, p2, p3, p4, c, c, c, c, width, name, commit);

    /// <summary>
    /// Wraps c once and takes the single-IColor box path.
    /// </summary>
    public static void AddLineBox(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4, double c, double? width = default,
        Name? name = null, bool commit = true)
        => b.AddLineBox(p1, p2, p3, p4, new RealColor(c), width, name, commit);

    /// <summary>
    /// Wraps the Color once and takes the single-IColor box path.
    /// </summary>
    public static void AddLineBox(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4, Color c, double? width = default,
        Name? name = null, bool commit = true)
        => b.AddLineBox(p1, p2, p3, p4, new RealColor(c), width, name, commit);

    /// <summary>
    /// Each corner color is wrapped in its own RealColor, in the order p1 to p4.
    /// </summary>
    public static void AddLineBox(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4, double c1, double c2, double c3, double c4, double? width = default,
        Name? name = null, bool commit = true)
        => b.AddLineBox(p1, p2, p3, p4, new RealColor(c1), new RealColor(c2),
                new RealColor(c3), new RealColor(c4), width, name, commit);
    /// <summary>
    /// Same per-corner wrapping, from Color values.
    /// </summary>
    public static void AddLineBox(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4, Color c1, Color c2, Color c3, Color c4, double? width = default,
        Name? name = null, bool commit = true)
        => b.AddLineBox(p1, p2, p3, p4, new RealColor(c1), new RealColor(c2),
                new RealColor(c3), new RealColor(c4), width, name, commit);

    /// <summary>
    /// Final box step. Corner k gets vector pk and color ck, and the four Point3 values are
    /// forwarded in the order p1, p2, p3, p4.
    /// </summary>
    public static void AddLineBox(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d p1, Vector3d p2, Vector3d p3, Vector3d p4, IColor c1, IColor c2, IColor c3, IColor c4,
        double? width = default, Name? name = null, bool commit = true)
        => b.AddLineBox(new Point3<Real, Real, Real>(p1.X, p1.Y, p1.Z, c1), new Point3<Real, Real, Real>(p2.X, p2.Y, p2.Z, c2),
            new Point3<Real, Real, Real>(p3.X, p3.Y, p3.Z, c3), new Point3<Real, Real, Real>(p4.X, p4.Y, p4.Z, c4), width, name, commit);

    /// <summary>
    /// Converts the scalar color with ToObsColor and continues with the IColor split-coordinate
    /// version.
    /// </summary>
    public static void AddPointsAndLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, double c, double? pSize = default, double? width = null, 
        Name? name = null, bool commit = true)
        => b.AddPointsAndLines(x, y, z, c.ToObsColor(), pSize, width, name, commit);
    /// <summary>
    /// Converts the Color with ToObsColor and continues with the IColor split-coordinate version.
    /// </summary>
    public static void AddPointsAndLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, Color c, double? pSize = default, double? width = null, 
        Name? name = null, bool commit = true)
        => b.AddPointsAndLines(x, y, z, c.ToObsColor(), pSize, width, name, commit);
    /// <summary>
    /// Draws markers at each coordinate and a connected strip through them. pSize controls only the
    /// points and width only the lines.
    /// </summary>
    public static void AddPointsAndLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor c, double? pSize = default, double? width = null, 
        Name? name = null, bool commit = true)
    {
        // A null pSize leaves sizes null, so the point call gets no per-point sizes. Otherwise
        // ToSizes builds them from x and the single size value.
        double?[]? sizes = pSize == null ? null : x.ToSizes(pSize.Value);
        // Points are added before the strip, using the same name and commit that the strip call
        // below also receives.
        b.AddPoints(x, y, z, c, sizes, name, commit);
        // The strip uses the same x, y and z in the same order, so for three inputs the line runs
        // from vertex 0 to 1 to 2, through the point positions just added.
        b.AddLinesConnected(x, y, z, c, width, name, commit);
    }

    /// <summary>
    /// Turns the scalar into a color with ToObsColor, then uses the Vector3d IColor version.
    /// </summary>
    public static void AddPointsAndLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] xyz, double c, double? pSize = default, double? width = null,
        Name? name = null, bool commit = true)
        => b.AddPointsAndLines(xyz, c.ToObsColor(), pSize, width, name, commit);
    /// <summary>
    /// Turns the Color into a color with ToObsColor, then uses the Vector3d IColor version.
    /// </summary>
    public static void AddPointsAndLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] xyz, Color c, double? pSize = default, double? width = null, 
        Name? name = null, bool commit = true)
        => b.AddPointsAndLines(xyz, c.ToObsColor(), pSize, width, name, commit);
    /// <summary>
    /// Vector3d form of points plus a connecting strip, following the same order and argument split
    /// as the split-coordinate version.
    /// </summary>
    public static void AddPointsAndLines(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] xyz, IColor c, double? pSize = default, double? width = null, 
        Name? name = null, bool commit = true)
    {
        // sizes is null when pSize is null. Otherwise it comes from xyz via ToSizes with the one
        // size value.
        double?[]? sizes = pSize == null ? null : xyz.ToSizes(pSize.Value);
        // The points go in first, with the same name and commit that the strip call also gets.
        b.AddPoints(xyz, c, sizes, name, commit);
        // The strip runs through the same vectors in order, with a single color and the given
        // width.
        b.AddLinesConnected(xyz, c, width, name, commit);
    }

    /// <summary>
    /// Base triangle case. Each vertex gets its own color, and the three Point3 values are
    /// forwarded in the order v1, v2, v3.
    /// </summary>
    public static void AddTri(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v1, Vector3d v2, Vector3d v3,
        IColor c1, IColor c2, IColor c3, Name? name = null, bool commit = true)
        => b.AddTri(new Point3<Real, Real, Real>(v1.X, v1.Y, v1.Z, c1),
            new Point3<Real, Real, Real>(v2.X, v2.Y, v2.Z, c2), new Point3<Real, Real, Real>(v3.X, v3.Y, v3.Z, c3),
            name, commit);

    /// <summary>
    /// Each scalar vertex color becomes a separate RealColor inside its Point3.
    /// </summary>
    public static void AddTri(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v1, Vector3d v2, Vector3d v3,
        double c1, double c2, double c3, Name? name = null, bool commit = true)
        => b.AddTri(new Point3<Real, Real, Real>(v1.X, v1.Y, v1.Z, new RealColor(c1)),
            new Point3<Real, Real, Real>(v2.X, v2.Y, v2.Z, new RealColor(c2)), new Point3<Real, Real, Real>(v3.X, v3.Y, v3.Z, new RealColor(c3)),
            name, commit);

    /// <summary>
    /// Each Color vertex color becomes a separate RealColor inside its Point3.
    /// </summary>
    public static void AddTri(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v1, Vector3d v2, Vector3d v3,
        Color c1, Color c2, Color c3, Name? name = null, bool commit = true)
        => b.AddTri(new Point3<Real, Real, Real>(v1.X, v1.Y, v1.Z, new RealColor(c1)),
            new Point3<Real, Real, Real>(v2.X, v2.Y, v2.Z, new RealColor(c2)), new Point3<Real, Real, Real>(v3.X, v3.Y, v3.Z, new RealColor(c3)),
            name, commit);

    /// <summary>
    /// The same IColor instance is passed for all three vertices.
    /// </summary>
    public static void AddTri(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v1, Vector3d v2, Vector3d v3,
        IColor c, Name? name = null, bool commit = true)
        => b.AddTri(v1, v2, v3, c, c, c, name, commit);

    /// <summary>
    /// Repeats c three times into the scalar three-color overload, which then makes three separate
    /// RealColor objects with equal values.
    /// </summary>
    public static void AddTri(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v1, Vector3d v2, Vector3d v3,
        double c, Name? name = null, bool commit = true)
        => b.AddTri(v1, v2, v3, c, c, c, name, commit);

    /// <summary>
    /// Repeats c three times into the Color three-color overload, so each vertex gets its own
    /// RealColor.
    /// </summary>
    public static void AddTri(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b, Vector3d v1, Vector3d v2, Vector3d v3,
        Color c, Name? name = null, bool commit = true)
        => b.AddTri(v1, v2, v3, c, c, c, name, commit);

    /// <summary>
    /// Converts x, y and z with ForObs and forwards them with one IColor for the batch.
    /// </summary>
    public static void AddTris(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor c, Name? name = null, bool commit = true)
        => b.AddTris(x.ForObs(), y.ForObs(), z.ForObs(), c, name, commit);

    /// <summary>
    /// Same ForObs conversion of the coordinates, with an IColor array forwarded alongside.
    /// </summary>
    public static void AddTris(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor[] c, Name? name = null, bool commit = true)
        => b.AddTris(x.ForObs(), y.ForObs(), z.ForObs(), c, name, commit);

    /// <summary>
    /// Builds the vertex array with ForObs using one color, then hands it to the Point3-array
    /// AddTris.
    /// </summary>
    public static void AddTris(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor c, Name? name = null, bool commit = true)
        => b.AddTris(v.ForObs(c), name, commit);

    /// <summary>
    /// The per-vertex colors are passed to ForObs together with the value 3, where the quad version
    /// passes 4.
    /// </summary>
    public static void AddTris(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor[] c, Name? name = null, bool commit = true)
        => b.AddTris(v.ForObs(c, 3), name, commit);
        
    /// <summary>
    /// Base quad case. Each corner has its own color, and the corners are forwarded in the order v1
    /// to v4.
    /// </summary>
    public static void AddQuad(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d v1, Vector3d v2, Vector3d v3, Vector3d v4,
        IColor c1, IColor c2, IColor c3, IColor c4, Name? name = null, bool commit = true)
        =>b.AddQuad(new Point3<Real, Real, Real>(v1.X, v1.Y, v1.Z, c1), new Point3<Real, Real, Real>(v2.X, v2.Y, v2.Z, c2),
            new Point3<Real, Real, Real>(v3.X, v3.Y, v3.Z, c3), new Point3<Real, Real, Real>(v4.X, v4.Y, v4.Z, c4),
            name, commit);

    /// <summary>
    /// Each scalar corner color becomes its own RealColor before the IColor quad overload runs.
    /// </summary>
    public static void AddQuad(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d v1, Vector3d v2, Vector3d v3, Vector3d v4,
        double c1, double c2, double c3, double c4, Name? name = null, bool commit = true)
        => b.AddQuad(v1, v2, v3, v4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);

    /// <summary>
    /// Each Color corner color becomes its own RealColor before the IColor quad overload runs.
    /// </summary>
    public static void AddQuad(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d v1, Vector3d v2, Vector3d v3, Vector3d v4,
        Color c1, Color c2, Color c3, Color c4, Name? name = null, bool commit = true)
        => b.AddQuad(v1, v2, v3, v4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);

    /// <summary>
    /// The same IColor instance is used for all four corners.
    /// </summary>
    public static void AddQuad(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d v1, Vector3d v2, Vector3d v3, Vector3d v4,
        IColor c, Name? name = null, bool commit = true)
        => b.AddQuad(v1, v2, v3, v4, c, c, c, c, name, commit);

    /// <summary>
    /// Repeats c for all four corners through the scalar four-color overload, which wraps each one
    /// separately.
    /// </summary>
    public static void AddQuad(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d v1, Vector3d v2, Vector3d v3, Vector3d v4,
        double c, Name? name = null, bool commit = true)
        => b.AddQuad(v1, v2, v3, v4, c, c, c, c, name, commit);

    /// <summary>
    /// Repeats c for all four corners through the Color four-color overload.
    /// </summary>
    public static void AddQuad(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d v1, Vector3d v2, Vector3d v3, Vector3d v4,
        Color c, Name? name = null, bool commit = true)
        => b.AddQuad(v1, v2, v3, v4, c, c, c, c, name, commit);

    /// <summary>
    /// Converts x, y and z with ForObs and forwards them with one IColor for the batch.
    /// </summary>
    public static void AddQuads(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor c, Name? name = null, bool commit = true)
        => b.AddQuads(x.ForObs(), y.ForObs(), z.ForObs(), c, name, commit);

    /// <summary>
    /// Same ForObs conversion of the coordinates, with an IColor array forwarded alongside.
    /// </summary>
    public static void AddQuads(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        double[] x, double[] y, double[] z, IColor[] c, Name? name = null, bool commit = true)
        => b.AddQuads(x.ForObs(), y.ForObs(), z.ForObs(), c, name, commit);

    /// <summary>
    /// Builds the vertex array with ForObs using one color, then hands it to the Point3-array
    /// AddQuads.
    /// </summary>
    public static void AddQuads(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor c, Name? name = null, bool commit = true)
        => b.AddQuads(v.ForObs(c), name, commit);

    /// <summary>
    /// Per-vertex colors go to ForObs together with the value 4, where the triangle version passes
    /// 3.
    /// </summary>
    public static void AddQuads(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Vector3d[] v, IColor[] c, Name? name = null, bool commit = true)
        => b.AddQuads(v.ForObs(c, 4), name, commit);

    /// <summary>
    /// Repositions an item already added under name. Only a V3 position is built, with no color, so
    /// the call changes where the item is and not its color.
    /// </summary>
    public static void UpdatePointPosition(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Name name, Vector3d v1, bool commit = true)
        => b.UpdatePointPosition(name, new V3<Real, Real, Real>(v1.X, v1.Y, v1.Z), commit);

    /// <summary>
    /// Both endpoints are converted to V3 in order, so v1 replaces the first end and v2 the second
    /// end of the named line.
    /// </summary>
    public static void UpdateLinePosition(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Name name, Vector3d v1, Vector3d v2, bool commit = true)
        => b.UpdateLinePosition(name, new V3<Real, Real, Real>(v1.X, v1.Y, v1.Z),
            new V3<Real, Real, Real>(v2.X, v2.Y, v2.Z), commit);

    /// <summary>
    /// The three vertices are converted to V3 in the order v1, v2, v3 and sent together for the
    /// named triangle, with commit passed through.
    /// </summary>
    public static void UpdateTriPosition(this IDrawingBuilder<Point3<Real, Real, Real>, V3<Real, Real, Real>> b,
        Name name, Vector3d v1, Vector3d v2, Vector3d v3, bool commit=true)
        => b.UpdateTriPosition(name, new V3<Real, Real, Real>(v1.X, v1.Y, v1.Z), new V3<Real, Real, Real>(v2.X, v2.Y, v2.Z),
           new V3<Real, Real, Real>(v3.X, v3.Y, v3.Z), commit);
}
