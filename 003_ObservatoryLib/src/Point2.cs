/*
 * A colored 2D point whose coordinates are generic IReal types, with a subclass for the common
 * case where both coordinates are Real. Every constructor overload ends in the one that takes a V2
 * vector and an IColor; a Color argument becomes a flat RealColor and a double becomes a numeric
 * RealColor. Min, Max, FracToOther, IncrementEpsilon and Sanitize build new points by delegating
 * to the vector (or to each coordinate) and to the color. WithColor and WithPosition instead
 * change this instance and return it, so calls can be chained.
 */
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Fixes both coordinate types to Real and adds only constructors, each chaining down to the
    /// base constructor.
    /// </summary>
    public class Point2 : Point2<Real,Real>
    {
        public Point2(double x, double y, Color c) : this(new Real(x), new Real(y), new RealColor(c)) { }
        public Point2(Vector2d v, double c) : this(new Real(v.X), new Real(v.Y), c) { }
        /// <summary>
        /// Routes through the double-and-Color overload, so the Color ends up stored as a flat
        /// RealColor.
        /// </summary>
        public Point2(Vector2d v, Color c) : this(v.X, v.Y, c) { }
        public Point2(Vector2d v, IColor c) : this(new Real(v.X), new Real(v.Y), c) { }
        public Point2(Real x, Real y, double c) : this(x, y, new RealColor(c)) { }
        public Point2(Real x, Real y, IColor c) : this(new V2<Real, Real>(x, y), c) { }
        public Point2(V2<Real, Real> vector, Color c) : this(vector, new RealColor(c)) { }
        public Point2(V2<Real, Real> vector, double c) : this(vector, new RealColor(c)) { }
        public Point2(V2<Real, Real> vector, IColor c) : base(vector, c) { }

    }

    public class Point2<TX,TY> : IPoint<Point2<TX, TY>, V2<TX,TY>>, IPoint2 where TX : IReal<TX> where TY : IReal<TY>
    {
        public V2<TX, TY> Point { get; set; }
        public TX X { get { return Point.X; } }
        public TY Y { get { return Point.Y; } }
        
        /// <summary>
        /// Reads each coordinate's Value; for RealTime coordinates that is the numeric form of the
        /// time, not the DateTime.
        /// </summary>
        public Vector2d GetNumericValue()
        {
            return new Vector2d(X.Value, Y.Value);
        }

        public IColor Color { get; set; }

        public Point2(TX x, TY y, Color c) : this(x, y, new RealColor(c)) { }
        public Point2(TX x, TY y, double c) : this(x, y, new RealColor(c)) { }
        public Point2(TX x, TY y, IColor c) : this(new V2<TX, TY>(x, y), c) { }
        public Point2(V2<TX, TY> vector, Color c) : this(vector, new RealColor(c)) { }
        public Point2(V2<TX, TY> vector, double c) : this(vector, new RealColor(c)) { }
        public Point2(V2<TX, TY> vector, IColor c)
        {
            Point = vector;
            Color = c;
        }
        /// <summary>
        /// Always produces Real coordinates, whatever TX and TY this generic class is closed over.
        /// </summary>
        public static Point2<Real, Real> FromVector(Vector2d point, Color color)
        {
            return new Point2<Real, Real>(new Real(point.X), new Real(point.Y), new RealColor(color));
        }
        public static Point2<Real, Real> FromVector(Vector2d point, double color)
        {
            return new Point2<Real, Real>(new Real(point.X), new Real(point.Y), new RealColor(color));
        }

        /// <summary>
        /// Formats as x,y,,color, for example 1,2,,C=0.5 for a numeric color of 0.5; a null color
        /// prints as empty.
        /// </summary>
        public override string ToString()
        {
            return X?.ToString() + "," + Y?.ToString()+",,"+Color?.ToString();
        }
        /// <summary>
        /// The new point gets the same Point value and the same Color instance, so a change made
        /// through that color object shows up in both points.
        /// </summary>
        public Point2<TX, TY> Copy()
        {
            return new Point2<TX, TY>(Point, Color);
        }
        /// <summary>
        /// Min and Max combine through the vector's and the color's own Min/Max; see RealColor for
        /// how flat colors are handled there.
        /// </summary>
        public Point2<TX, TY> Min(Point2<TX, TY> other)
        {
            return new Point2<TX, TY>(Point.Min(other.Point), Color.Min(other.Color));
        }
        public Point2<TX, TY> Max(Point2<TX, TY> other)
        {
            return new Point2<TX, TY>(Point.Max(other.Point), Color.Max(other.Color));
        }

        public Point2<TX, TY> FracToOther(Point2<TX, TY> other, double frac)
        {
            return new Point2<TX, TY>(Point.FracToOther(other.Point, frac), Color.FracToOther(other.Color, frac));
        }
        public Point2<TX, TY> IncrementEpsilon(bool upDown)
        {
            return new Point2<TX, TY>(Point.IncrementEpsilon(upDown), Color.IncrementEpsilon(upDown));
        }
        public bool ValueEquals(Point2<TX, TY> other)
        {
            return Point.ValueEquals(other.Point) && Color.ValueEquals(other.Color);
        }
        /// <summary>
        /// Each coordinate and the color is nudged by its own IncrementEpsilon only where it equals
        /// the matching part of other, so a point equal to other in X alone moves only in X.
        /// </summary>
        public Point2<TX, TY> Sanitize(bool upDown, Point2<TX, TY> other)
        {
            return new Point2<TX, TY>(X.Sanitize(upDown, other.X), Y.Sanitize(upDown, other.Y), Color.Sanitize(upDown, other.Color));
        }
        public bool IsNasty()
        {
            return (X.IsNasty() || Y.IsNasty() ||
                            Color.IsNasty());
        }

        /// <summary>
        /// Changes and returns this instance rather than a copy.
        /// </summary>
        public Point2<TX, TY> WithColor(IColor color)
        {
            Color = color;
            return this;
        }

        public Point2<TX, TY> WithPosition(V2<TX, TY> pos)
        {
            Point = pos;
            return this;
        }
    }
}
