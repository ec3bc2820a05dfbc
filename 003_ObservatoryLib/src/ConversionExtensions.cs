/*
 * Converts plain doubles, ints, DateTimes, vectors and colour sources into the library's Real,
 * RealTime, vertex, point and IColor types. Scalar overloads wrap a value directly, sequence
 * overloads project each item into a new array, and key/value overloads build a dictionary that
 * keeps the keys. Point overloads attach either one colour shared by every point or a colour
 * picked by index. Colour overloads turn numbers into RealColor values, booleans into a true or
 * false colour, and nulls into a fallback colour, with defaults taken from the three public static
 * colour fields. ToObsColors overloads return null for a null input through ?., while ForObs
 * overloads do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
  public static class ConversionExtensions
  {
    public static Real ForObs(this double v) => new Real(v);
    public static Real ForObs(this int v) => new Real(v);
    public static RealTime ForObs(this DateTime t) => new RealTime(t);

    /// <summary>
    /// Each item is projected through Select and the result is materialised into a new array, so
    /// later changes to the source do not alter it.
    /// </summary>
    public static Real[] ForObs(this IEnumerable<double> v) => v.Select(i => new Real(i)).ToArray();
    public static Real[] ForObs(this IEnumerable<int> v) => v.Select(i => new Real(i)).ToArray();
    public static RealTime[] ForObs(this IEnumerable<DateTime> t) => t.Select(i => new RealTime(i)).ToArray();

    /// <summary>
    /// Keys are carried over unchanged; ToDictionary throws if two pairs share a key.
    /// </summary>
    public static Dictionary<T, Real> ForObs<T>(this IEnumerable<KeyValuePair<T, double>> v) => v.ToDictionary(i => i.Key, i => ForObs(i.Value));
    public static Dictionary<T, Real> ForObs<T>(this IEnumerable<KeyValuePair<T, int>> v) => v.ToDictionary(i => i.Key, i => ForObs(i.Value));
    public static Dictionary<T, RealTime> ForObs<T>(this IEnumerable<KeyValuePair<T, DateTime>> v) => v.ToDictionary(i => i.Key, i => ForObs(i.Value));

    public static V2<Real, Real>[] ForObs(this IEnumerable<Vector2d> v)
    {
      // The sequence is enumerated twice, once by Count() to size the array and once by foreach to
      // fill it.
      var res = new V2<Real, Real>[v.Count()];
      int i = 0;
      foreach (var item in v)
      {
        // Each component is cast separately to Real; the result holds only position, with no
        // colour.
        res[i++] = new V2<Real, Real>((Real)item.X, (Real)item.Y);
      }
      return res;
    }
    public static V3<Real, Real, Real>[] ForObs(this IEnumerable<Vector3d> v)
    {
      var res = new V3<Real, Real, Real>[v.Count()];
      int i = 0;
      foreach (var item in v)
      {
        res[i++] = new V3<Real, Real, Real>((Real)item.X, (Real)item.Y, (Real)item.Z);
      }
      return res;
    }
    #region Point2
    /// <summary>
    /// The double becomes one RealColor, and that single IColor instance is stored in every point
    /// the overload below builds.
    /// </summary>
    public static Point2<Real, Real>[] ForObs(this IEnumerable<Vector2d> v, double c) => ForObs(v, new RealColor(c));
    public static Point2<Real, Real>[] ForObs(this IEnumerable<Vector2d> v, Color c) => ForObs(v, new RealColor(c));
    public static Point2<Real, Real>[] ForObs(this IEnumerable<Vector2d> v, IColor c)
    {
      var res = new Point2<Real, Real>[v.Count()];
      int i = 0;
      foreach (var item in v)
      {
        res[i++] = new Point2<Real, Real>((Real)item.X, (Real)item.Y, c);
      }
      return res;
    }

    /// <summary>
    /// Each colour covers numPer consecutive points through index i / numPer; for example, 6
    /// vectors, 2 colours and numPer 3 give points 0–2 the colour c[0] and points 3–5 the colour
    /// c[1].
    /// </summary>
    public static Point2<Real, Real>[] ForObs(this Vector2d[] v, IColor[] c, int numPer = 1)
    {
      var l = v.Length;
      // When the lengths match, colours pair one-to-one whatever numPer was passed; for example, 4
      // points, 4 colours and numPer 2 still use c[i].
      if (v.Length == c.Length)
        numPer = 1;
      var res = new Point2<Real, Real>[l];
      for (int i = 0; i < l; i++)
      {
        res[i] = new Point2<Real, Real>((Real)v[i].X, (Real)(v[i].Y), c[i / numPer]);
      }
      return res;
    }
    #endregion
    #region Point3
    public static Point3<Real, Real, Real>[] ForObs(this IEnumerable<Vector3d> v, double c) => ForObs(v, new RealColor(c));
    public static Point3<Real, Real, Real>[] ForObs(this IEnumerable<Vector3d> v, Color c) => ForObs(v, new RealColor(c));
    public static Point3<Real, Real, Real>[] ForObs(this IEnumerable<Vector3d> v, IColor c)
    {
      var res = new Point3<Real, Real, Real>[v.Count()];
      int i = 0;
      foreach (var item in v)
      {
        res[i++] = new Point3<Real, Real, Real>((Real)item.X, (Real)item.Y, (Real)item.Z, c);
      }
      return res;
    }

    /// <summary>
    /// Same indexing as the 2D version: i / numPer selects the colour, and numPer is reset to 1
    /// when the colour and vector counts match.
    /// </summary>
    public static Point3<Real, Real, Real>[] ForObs(this Vector3d[] v, IColor[] c, int numPer = 1)
    {
      var l = v.Length;
      if (c.Length == v.Length)
        numPer = 1;
      var res = new Point3<Real, Real, Real>[l];
      for (int i = 0; i < l; i++)
      {
        res[i] = new Point3<Real, Real, Real>((Real)v[i].X, (Real)(v[i].Y), (Real)(v[i].Z), c[i / numPer]);
      }
      return res;
    }
    #endregion
    /// <summary>
    /// A null array yields null through ?. rather than an empty array.
    /// </summary>
    public static double?[] MakeNullable(this double[] values) => values?.Select(i => new double?(i)).ToArray();
    public static double? MakeNullable(this double value) => new double?(value);

    #region Colors
    /// <summary>
    /// These are mutable statics read at call time by IfNull, IfTrue and IfFalse, so assigning one
    /// changes the fallback for every later call that passes no explicit colour.
    /// </summary>
    public static Color NullColor = Colors.HotPink;
    public static Color TrueColor = Colors.Blue;
    public static Color FalseColor = Colors.Red;

    /// <summary>
    /// Specify the color if double is null, default = crazyPink
    /// </summary>
    static ObservatoryLib.Drawing.Color IfNull(Color? nullColor) => nullColor.HasValue ? nullColor.Value : NullColor;
    /// <summary>
    /// Specify the color if true, default is blue
    /// </summary>
    static ObservatoryLib.Drawing.Color IfTrue(Color? trueColor) => trueColor.HasValue ? trueColor.Value : TrueColor;
    /// <summary>
    /// Specify the color if false, default is red
    /// </summary>
    static ObservatoryLib.Drawing.Color IfFalse(Color? falseColor) => falseColor.HasValue ? falseColor.Value : FalseColor;
    public static IColor ToObsColor(this double color) => new RealColor(color);
    public static IColor ToObsColor(this int color) => new RealColor((double)color);
    /// <summary>
    /// A true value uses trueColor, or TrueColor when it is omitted; a false value with no
    /// falseColor gives FalseColor, which is Red by default.
    /// </summary>
    public static IColor ToObsColor(this Boolean color, Color? trueColor = null, Color? falseColor = null) => new RealColor((Boolean)color ? IfTrue(trueColor) : IfFalse(falseColor));
    public static IColor ToObsColor(this Color color) => new RealColor(color);
    /// <summary>
    /// A value is wrapped as a numeric RealColor; a null falls back to ifNull, or to NullColor when
    /// ifNull is also null.
    /// </summary>
    public static IColor ToObsColor(this double? color, Color? ifNull = null)
    {
      if (color.HasValue)
        return new RealColor(color.Value);
      else
        return new RealColor(IfNull(ifNull));
    }
    /// <summary>
    /// Same rule as the double? overload, with the int widened to double first.
    /// </summary>
    public static IColor ToObsColor(this int? color, Color? ifNull = null)
    {
      if (color.HasValue)
        return new RealColor((double)color.Value);
      else
        return new RealColor(IfNull(ifNull));
    }
    /// <summary>
    /// This gives a three-way choice: null uses ifNull or NullColor, true uses trueColor or
    /// TrueColor, and false uses falseColor or FalseColor.
    /// </summary>
    public static IColor ToObsColor(this Boolean? color, Color? ifNull = null, Color? trueColor = null, Color? falseColor = null)
    {
      if (color.HasValue)
        return new RealColor((Boolean)color.Value ? IfTrue(trueColor) : IfFalse(falseColor));
      else
        return new RealColor(IfNull(ifNull));
    }
    public static IColor ToObsColor(this Color? color, Color? ifNull = null)
    {
      if (color.HasValue)
        return new RealColor(color.Value);
      else
        return new RealColor(IfNull(ifNull));
    }
    /// <summary>
    /// The array has one colour per element in source order, and a null sequence returns null
    /// instead of throwing.
    /// </summary>
    public static IColor[] ToObsColors(this IEnumerable<double> colors) => colors?.Select(i => ToObsColor(i)).ToArray();
    public static IColor[] ToObsColors(this IEnumerable<int> colors) => colors?.Select(i => ToObsColor(i)).ToArray();
    /// <summary>
    /// The same optional true and false colours are passed to every element.
    /// </summary>
    public static IColor[] ToObsColors(this IEnumerable<Boolean> colors, Color? trueColor = null, Color? falseColor = null) => colors?.Select(i => ToObsColor(i, trueColor, falseColor)).ToArray();
    public static IColor[] ToObsColors(this IEnumerable<Color> colors) => colors?.Select(i => ToObsColor(i)).ToArray();
    /// <summary>
    /// Null elements each get the shared ifNull fallback, so the output has the same length as the
    /// input.
    /// </summary>
    public static IColor[] ToObsColors(this IEnumerable<double?> colors, Color? ifNull = null) => colors?.Select(i => ToObsColor(i, ifNull)).ToArray();
    public static IColor[] ToObsColors(this IEnumerable<int?> colors, Color? ifNull = null) => colors?.Select(i => ToObsColor(i, ifNull)).ToArray();
    public static IColor[] ToObsColors(this IEnumerable<Boolean?> colors, Color? ifNull = null, Color? trueColor = null, Color? falseColor = null) => colors?.Select(i => ToObsColor(i, ifNull, trueColor, falseColor)).ToArray();
    public static IColor[] ToObsColors(this IEnumerable<Color?> colors, Color? ifNull = null) => colors?.Select(i => ToObsColor(i, ifNull)).ToArray();
    /// <summary>
    /// These dictionary variants keep the keys, map each value through the matching ToObsColor
    /// overload, return null for null input, and throw on duplicate keys.
    /// </summary>
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, double>> colors) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value));
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, int>> colors) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value));
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, bool>> colors, Color? trueColor = null, Color? falseColor = null) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value, trueColor, falseColor));
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, Color>> colors) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value));
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, double?>> colors, Color? ifNull = null) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value, ifNull));
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, int?>> colors, Color? ifNull = null) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value, ifNull));
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, bool?>> colors, Color? ifNull = null, Color? trueColor = null, Color? falseColor = null) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value, ifNull, trueColor, falseColor));
    public static Dictionary<T, IColor> ToObsColors<T>(this IEnumerable<KeyValuePair<T, Color?>> colors, Color? ifNull = null) => colors?.ToDictionary(i => i.Key, i => ToObsColor(i.Value, ifNull));
    #endregion
  }
}
