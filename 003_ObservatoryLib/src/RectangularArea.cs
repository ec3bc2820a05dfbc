/*
 * An axis-aligned 2D rectangle stored as a centre and side lengths; Min, Max, the corners, the
 * area and the bounds are all recomputed from those two on each read. Factory methods convert
 * min/max or min/size input into that form. Instance methods scale, shrink and intersect the
 * rectangle, and convert it to pixel rectangles, corner sets, bounds and a four-component vector.
 */
using System;
using System.Collections.Generic;

using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class RectangularArea
    {
        //This class is used for 2d drawing. It is ambivalent about Y orientation.
        //params: center, sidelengths

        private Vector2d _Center;
        /// <summary>
        /// Side lengths are not checked: a max smaller than min yields negative lengths, and Min
        /// then lies beyond Max.
        /// </summary>
        private Vector2d _SideLengths;

        public Vector2d Center => _Center;

        public Vector2d SideLengths => _SideLengths;

        public Vector2d Min => _Center - (_SideLengths * .5);

        public Vector2d Max => _Center + (_SideLengths * .5);

        public Vector2d LowerLeft => new Vector2d(Min.X, Min.Y);

        public Vector2d UpperLeft => new Vector2d(Min.X, Max.Y);

        public Vector2d LowerRight => new Vector2d(Max.X, Min.Y);

        public Vector2d UpperRight => new Vector2d(Max.X, Max.Y);

        /// <summary>
        /// Negative when exactly one side length is negative.
        /// </summary>
        public double Area => _SideLengths.X * _SideLengths.Y;

        /// <summary>
        /// Double division: a zero height gives infinity, or NaN when both lengths are zero.
        /// </summary>
        public double AspectRatio => _SideLengths.X / _SideLengths.Y;

        public static RectangularArea UnitSquare()
        {
            return RectangularArea.FromMinMax(new Vector2d(0, 0), new Vector2d(1, 1));
        }

        public static RectangularArea FromMinAndSize(double minX, double minY, double sizeX, double sizeY)
        {
            return FromMinMax(new Vector2d(minX, minY), new Vector2d(minX + sizeX, minY + sizeY));
        }

        public static RectangularArea FromMinMax(double minX, double minY, double maxX, double maxY)
        {
            Vector2d min = new Vector2d(minX, minY);
            Vector2d max = new Vector2d(maxX, maxY);
            return FromMinMax(min, max);
        }
        /// <summary>
        /// Example: min (0,0) and max (4,2) give centre (2,1) and side lengths (4,2).
        /// </summary>
        public static RectangularArea FromMinMax(Vector2d min, Vector2d max)
        {
            Vector2d center = (min + max) * 0.5;
            Vector2d difference = max - min;
            return new RectangularArea(center, difference);
        }

        /// <summary>
        /// Reads .Value at both ends of each axis and converts to a centre and side lengths the
        /// same way FromMinMax does.
        /// </summary>
        public RectangularArea(D2Set<Bounds<Real>> bounds)
        {
            double minX = bounds.X.MinValue.Value;
            double maxX = bounds.X.MaxValue.Value;
            double minY = bounds.Y.MinValue.Value;
            double maxY = bounds.Y.MaxValue.Value;

            _Center = new Vector2d((maxX + minX) / 2, (maxY + minY) / 2);
            _SideLengths = new Vector2d((maxX - minX), (maxY - minY));
        }
        public RectangularArea(Vector2d center, Vector2d sideLengths)
        {
            this._Center = center;
            this._SideLengths = sideLengths;
        }

        /// <summary>
        /// Scales a pixel size by the side lengths and truncates to int: side lengths 0.5 x 0.25 on
        /// 800 x 600 give 400 x 150.
        /// </summary>
        public Size Decrease(Size size)
        {
            return new Size((int)(size.Width * SideLengths.X), (int)(size.Height * SideLengths.Y));
        }

        /// <summary>
        /// Multiplies the centre and side lengths by the size, turning an area given in fractions
        /// into the same area in size units, with no rounding.
        /// </summary>
        public RectangularArea ScaleTo(Size size)
        {     
            return new RectangularArea(new Vector2d(this._Center.X * size.Width, this._Center.Y * size.Height),
                                 new Vector2d(this._SideLengths.X * size.Width, this._SideLengths.Y * size.Height));
        }

        /// <summary>
        /// Offsets Min by frac scaled by SideLengths, so frac (0,0) gives Min.
        /// </summary>
        public Vector2d FracWithin(Vector2d frac)
        {
            return Min + (frac * SideLengths);
        }

        /// <summary>
        /// Moves every side inward by amount, and a negative amount grows the area. Returns null
        /// when a side would shrink to zero or invert: 0..4 by 0..2 eroded by 1 gives y from 1 to
        /// 1, and so null.
        /// </summary>
        public RectangularArea Erode(double amount)
        {
            Vector2d min = new Vector2d(Min.X + amount, Min.Y + amount);
            Vector2d max = new Vector2d(Max.X - amount, Max.Y - amount);
            if (min.X >= max.X || min.Y >= max.Y)
            {
                return null;
            }
            return FromMinMax(min, max);
        }

        /// <summary>
        /// Exact equality of centre and side lengths, with no tolerance.
        /// </summary>
        public bool IsEquivalent(RectangularArea other)
        {
            if (other == null)
                return false;
            return Center == other.Center && SideLengths == other.SideLengths;
        }

        /// <summary>
        /// Intersection with stencil; null when the two do not overlap or only touch along an edge
        /// or at a corner. Example: 0..2 x 0..2 clipped by 1..3 x 1..3 gives 1..2 x 1..2.
        /// </summary>
        public RectangularArea Clip(RectangularArea stencil)
        {
            double stenMinX = stencil.Min.X;
            double stenMinY = stencil.Min.Y;
            double stenMaxX = stencil.Max.X;
            double stenMaxY = stencil.Max.Y;

            double thisMinX = Min.X;
            double thisMinY = Min.Y;
            double thisMaxX = Max.X;
            double thisMaxY = Max.Y;

            double minx = Math.Max(stenMinX, thisMinX);
            double miny = Math.Max(stenMinY, thisMinY);
            double maxx = Math.Min(stenMaxX, thisMaxX);
            double maxy = Math.Min(stenMaxY, thisMaxY);

            if (minx >= maxx || miny >= maxy)
                return null;
            return FromMinMax(new Vector2d(minx, miny), new Vector2d(maxx, maxy));
        }

        public Rectangle ToRectangle()
        {
            // Each value is truncated toward zero by the int cast, not rounded.
            return new Rectangle((int)Min.X, (int)(Min.Y), (int)SideLengths.X, (int)SideLengths.Y);
        }

        public FourCorners ToFourCorners()
        {
            // Corners run (min x, min y), (max x, min y), (max x, max y), (min x, max y), the same
            // order as Corners().
            return new FourCorners(new Vector2d(Min.X, Min.Y), new Vector2d(Max.X, Min.Y),
                new Vector2d(Max.X, Max.Y), new Vector2d(Min.X, Max.Y));
        }

        public List<Vector2d> Corners()
        {
            return new List<Vector2d>() { new Vector2d(Min.X, Min.Y), new Vector2d(Max.X, Min.Y), new Vector2d(Max.X, Max.Y), new Vector2d(Min.X, Max.Y) };
        }

        public D2Set<Bounds<Real>> Bounds
        {
            get
            {
                return new D2Set<Bounds<Real>>(
                    new Bounds<Real>((Real)Min.X, (Real)Max.X),
                    new Bounds<Real>((Real)Min.Y, (Real)Max.Y));
            }
        }

        /// <summary>
        /// Packs (xMove, xLen, yMove, yLen). xMove equals 2*centreX - 1, mapping the centre from
        /// 0..1 to -1..1, and yMove first flips y through 1 - Max.Y, giving 1 - 2*centreY. Example:
        /// 0..0.5 x 0..0.5 gives (-0.5, 0.5, 0.5, 0.5).
        /// </summary>
        public Vector4 GetAsVector4()
        {
            var xOffset = (float)Min.X;
            var xLen = (float)(Max.X - Min.X);
            var yOffset = (float)(1 - Max.Y);
            var yLen = (float)(Max.Y - Min.Y);
            var xMove = 2 * xOffset - 1 + xLen;
            var yMove = 2 * yOffset - 1 + yLen;
            return new Vector4(xMove, xLen, yMove, yLen);
        }

        public override string ToString()
        {
            return "\n [" + Min.ToShortString() + "]->[" + Max.ToShortString() + "]";
        }
    }
}
