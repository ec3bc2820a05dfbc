/*
 * A colored 3D point built the same way as the 2D point: generic IReal coordinates in a V3 vector,
 * an IColor, and a subclass for all-Real coordinates whose constructors all chain to the
 * V3-and-IColor constructor. Min, Max, FracToOther, IncrementEpsilon and Sanitize return new
 * points, combining the vector (or each coordinate) and the color through their own methods.
 * WithColor and WithPosition change this instance instead. An extension on Type tells 2D and 3D
 * point types apart by their type name.
 */
using System;
using System.Linq;

using ObservatoryLib.Drawing;
using ObservatoryLib;

namespace ObservatoryLib
{
    /// <summary>
    /// Fixes all three coordinate types to Real and only adds constructors.
    /// </summary>
    public class Point3 : Point3<Real, Real, Real>
    {
        public Point3(double x, double y, double z, Color c) : this(new Real(x), new Real(y), new Real(z), new RealColor(c)) { }
        public Point3(Vector3d v, double c) : this(new Real(v.X), new Real(v.Y), new Real(v.Z), c) { }
        /// <summary>
        /// Goes through the three-double-and-Color overload, so the color is stored as a flat
        /// RealColor.
        /// </summary>
        public Point3(Vector3d v, Color c) : this(v.X, v.Y, v.Z, c) { }
        public Point3(Vector3d v, IColor c) : this(new Real(v.X), new Real(v.Y), new Real(v.Z), c) { }
        public Point3(Real x, Real y, Real z, double c) : this(x, y, z, new RealColor(c)) { }
        public Point3(Real x, Real y, Real z, IColor c) : this(new V3<Real, Real, Real>(x, y, z), c) { }
        public Point3(V3<Real, Real, Real> vector, Color c) : this(vector, new RealColor(c)) { }
        public Point3(V3<Real, Real, Real> vector, double c) : this(vector, new RealColor(c)) { }
        public Point3(V3<Real, Real, Real> vector, IColor c) : base(vector, c) { }
    }

    public class Point3<TX,TY,TZ> : IPoint<Point3<TX, TY, TZ>, V3<TX, TY, TZ>>, IPoint3 where TX :IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public V3<TX, TY, TZ> Point { get; set; }
        public TX X { get { return Point.X; } }
        public TY Y { get { return Point.Y; } }
        public TZ Z { get { return Point.Z; } }
        /// <summary>
        /// Uses each coordinate's numeric Value, so time coordinates come out in their numeric
        /// form.
        /// </summary>
        public Vector3d GetNumericValue()
        {
            return new Vector3d(X.Value, Y.Value, Z.Value);
        }

        public IColor Color { get; set; }

        public Point3(TX x, TY y, TZ z, Color c) : this(x, y, z, new RealColor(c)) { }
        public Point3(TX x, TY y, TZ z, double c) : this(x, y, z, new RealColor(c)) { }
        public Point3(TX x, TY y, TZ z, IColor c) : this(new V3<TX, TY, TZ>(x, y, z), c) { }
        public Point3(V3<TX, TY, TZ> vector, Color c) : this(vector, new RealColor(c)) { }
        public Point3(V3<TX, TY, TZ> vector, double c) : this(vector, new RealColor(c)) { }
        public Point3(V3<TX, TY, TZ> vector, IColor c)
        {
            Point = vector;
            Color = c;
        }
        /// <summary>
        /// Returns Real coordinates regardless of the TX, TY and TZ this class is closed over; the
        /// double overload gives a numeric color and the Color overload gives a flat one.
        /// </summary>
        public static Point3<Real, Real, Real> FromVector(Vector3d point, Color color)
        {
            return new Point3<Real, Real, Real>(new Real(point.X), new Real(point.Y), new Real(point.Z), new RealColor(color));
        }
        public static Point3<Real, Real, Real> FromVector(Vector3d point, double color)
        {
            return new Point3<Real, Real, Real>(new Real(point.X), new Real(point.Y), new Real(point.Z), new RealColor(color));
        }

        /// <summary>
        /// Passes the right and up D3 directions to GetComponents on the vector's inner Point and
        /// returns the resulting Vector2d; the color plays no part.
        /// </summary>
        public Vector2d GetComponents(D3 right, D3 up)
        {
            return Point.Point.GetComponents(right, up);
        }
        /// <summary>
        /// Formats as x,y,z,color with single commas throughout, unlike the 2D point's double comma
        /// before the color; a null color prints as empty.
        /// </summary>
        public override string ToString()
        {
            return X?.ToString() + "," + Y?.ToString() + "," + Z?.ToString() +","+ Color?.ToString();
        }

        /// <summary>
        /// Shares the Point value and the Color instance with the original.
        /// </summary>
        public Point3<TX, TY, TZ> Copy()
        {
            return new Point3<TX, TY, TZ>(Point, Color);
        }
        public Point3<TX,TY,TZ> Min(Point3<TX,TY,TZ> other)
        {
            return new Point3<TX, TY, TZ>(Point.Min(other.Point),  Color.Min(other.Color));
        }
        public Point3<TX,TY,TZ> Max(Point3<TX,TY,TZ> other)
        {
            return new Point3<TX, TY, TZ>(Point.Max(other.Point), Color.Max(other.Color));
        }

        /// <summary>
        /// Interpolates position and color with the same frac: 0 keeps this point's parts, 1 takes
        /// other's, and for Real coordinates values outside that range extrapolate.
        /// </summary>
        public Point3<TX,TY,TZ> FracToOther(Point3<TX,TY,TZ> other, double frac)
        {
            return new Point3<TX, TY, TZ>(Point.FracToOther(other.Point, frac), Color.FracToOther(other.Color, frac));
        }
        public Point3<TX,TY,TZ> IncrementEpsilon(bool upDown)
        {
            return new Point3<TX, TY, TZ>(Point.IncrementEpsilon(upDown), Color.IncrementEpsilon(upDown));
        }
        public bool ValueEquals(Point3<TX,TY,TZ> other)
        {
            return Point.ValueEquals(other.Point) && Color.ValueEquals(other.Color);
        }
        /// <summary>
        /// Only the parts equal to other's matching parts are nudged, each by its own
        /// IncrementEpsilon in the upDown direction.
        /// </summary>
        public Point3<TX,TY,TZ> Sanitize(bool upDown, Point3<TX,TY,TZ> other)
        {
            return new Point3<TX, TY, TZ>(X.Sanitize(upDown, other.X), Y.Sanitize(upDown, other.Y), Z.Sanitize(upDown, other.Z), Color.Sanitize(upDown, other.Color));
        }
        /// <summary>
        /// True as soon as any coordinate or the color reports IsNasty; evaluation stops at the
        /// first that does.
        /// </summary>
        public bool IsNasty()
        {
            return (X.IsNasty() || Y.IsNasty() ||
                Z.IsNasty() || Color.IsNasty() );
        }

        /// <summary>
        /// Both With methods change this instance and return it, so anything holding the same
        /// object sees the change.
        /// </summary>
        public Point3<TX,TY,TZ> WithColor(IColor color)
        {
            Color = color;
            return this;
        }

        public Point3<TX,TY,TZ> WithPosition(V3<TX,TY,TZ> pos)
        {
            Point = pos;
            return this;
        }
    }

    public static class IPointExtensions
    {
        /// <summary>
        /// Decides by substring of the type's simple name, checking Point2 before Point3; generic
        /// names such as Point2`2 still match, and a type whose name contains neither throws.
        /// </summary>
        public static bool Is3dPoint(this Type t)
        {
            if(t.Name.Contains("Point2"))
            {
                return false;
            }
            if(t.Name.Contains("Point3"))
            {
                return true;
            }
            throw new Exception("unrecognized point type");
        }
    }
}
