/*
 * Small geometry value types over Vector2d and Vector3d: a corner quad that can be rescaled for
 * non-power-of-two sizes, 2D segment intersection with segments and rays, 3D segments convertible
 * to rays, and ray–plane intersection. Segment directions and lengths are recomputed from the
 * public endpoint fields on every access, so edits to P0 or P1 take effect at once. PolygonFactory
 * picks a 2D or 3D polygon from the generic vertex type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public struct FourCorners
    {
        public FourCorners(Vector2d lowerLeft, Vector2d lowerRight, Vector2d upperRight, Vector2d upperLeft)
        {
            LowerLeft = lowerLeft;
            LowerRight = lowerRight;
            UpperRight = upperRight;
            UpperLeft = upperLeft;
        }

        public static FourCorners Unit()
        {
            // Arguments are xmin, xmax, ymin, ymax, so this is the square from (0,0) to (1,1),
            // corners counterclockwise from the lower left.
            return new FourCorners(0, 1, 0, 1);
        }

        public FourCorners(double xmin, double xmax, double ymin, double ymax) :
            this(new Vector2d(xmin, ymin), new Vector2d(xmax, ymin), new Vector2d(xmax, ymax), new Vector2d(xmin, ymax))
        {

        }

        public Vector2d LowerLeft;
        public Vector2d LowerRight;
        public Vector2d UpperRight;
        public Vector2d UpperLeft;

        public List<Vector2d> ToList()
        {
            return new List<Vector2d> { LowerLeft, LowerRight, UpperRight, UpperLeft };
        }

        /// <summary>
        /// Scales every corner component-wise by width/expandedWidth and height/expandedHeight;
        /// e.g. if a width of 300 expands to 512, each x is multiplied by about 0.586, so an x of 1
        /// becomes about 0.586.
        /// </summary>
        public FourCorners AdjustForNPOT(int width, int height)
        {
            // Held as double so the ratios below use floating-point rather than integer division.
            double expandedWidth = ObsMath.NextHigherPowerOfTwo(width);
            double expandedHeight = ObsMath.NextHigherPowerOfTwo(height);

            Vector2d horizontalScale = new Vector2d((width / expandedWidth), (height / expandedHeight));

            return new FourCorners(LowerLeft.ComponentWiseMultiply(horizontalScale), LowerRight.ComponentWiseMultiply(horizontalScale), UpperRight.ComponentWiseMultiply(horizontalScale), UpperLeft.ComponentWiseMultiply(horizontalScale));
        }
    }

    public class LineSegment2
    {
        public Vector2d P0, P1;

        /// <summary>
        /// Get the direction from P0 to P1.
        /// </summary>
        public Vector2d Direction
        {
            get
            {
                return (P1 - P0).Unitize();
            }
        }

        /// <summary>
        /// Get the length from P0 to P1.
        /// </summary>
        public double Length
        {
            get
            {
                return (P1 - P0).Length;
            }
        }

        public LineSegment2(Vector2d p0, Vector2d p1)
        {
            P0 = p0;
            P1 = p1;
        }

        /// <summary>
        /// Return the intersection point with the given line segment, or null if they don't intersect.
        /// </summary>
        public Vector2d? IntersectionPoint(LineSegment2 other)
        {
            // When exactly one endpoint is shared, that point is returned with no further test;
            // identical or reversed segments skip these checks and end up parallel below, giving
            // null.
            if (P0 == other.P0 && P1 != other.P1) return P0;
            if (P1 == other.P1 && P0 != other.P0) return P1;
            if (P0 == other.P1 && P1 != other.P0) return P0;
            if (P1 == other.P0 && P0 != other.P1) return P1;

            var dir = Direction;
            var normal = dir.RightPerpendicular();
            var dir2 = other.Direction;
            // dist is the signed offset of other.P0 from this segment's line along the normal, and
            // divisor is how far other moves along that normal per unit length; zero means
            // parallel or collinear, so null is returned.
            var dist = (other.P0 - P0).Dot(normal);
            var divisor = (dir2).Dot(normal);
            if (divisor == 0) return null;
            // d2 is the distance along other from other.P0 to this line; e.g. this (0,0)-(2,0) and
            // other (1,-1)-(1,1) give d2 = 1 whichever way the normal points, then point (1,0) and
            // d1 = 1, inside both ranges.
            var d2 = (-dist) / divisor;

            if (d2 > other.Length || d2 < 0) return null;

            var point = other.P0 + (dir2 * d2);
            var d1 = (point - P0).Dot(dir);
            if (d1 > Length || d1 < 0) return null;

            return point;
        }

        /// <summary>
        /// Return the intersection point with the given ray, or null if they don't intersect. Intersection point includes ray's endpoint but not ours.
        /// </summary>
        public Vector2d? IntersectionPoint(Ray2 ray)
        {
            if (P0 == ray.Origin) return P0;
            if (P1 == ray.Origin) return P1;
            var dir = Direction;
            var normal = dir.RightPerpendicular();
            var dist = (ray.Origin - P0).Dot(normal);
            var divisor = (ray.Direction).Dot(normal);
            if (divisor == 0) return null;
            // Same construction as the segment case, with the sign folded into the subtraction
            // below: origin minus direction times dist/divisor is where the ray's line crosses
            // this segment's line.
            var d2 = (dist) / divisor;

            var point = ray.Origin - (ray.Direction * d2);
            var d1 = (point - P0).Dot(dir);
            if (d1 > Length || d1 < 0) return null;
            // Rejects crossings behind the ray origin; a crossing exactly at the origin passes.
            if ((point - ray.Origin).Dot(ray.Direction) < 0) return null;

            return point;
        }
    }

    public class LineSegment3
    {
        public Vector3d P0, P1;

        /// <summary>
        /// The direction from P0 to P1.
        /// </summary>
        public Vector3d Direction
        {
            get
            {
                return (P1 - P0).Unitize();
            }
        }

        /// <summary>
        /// The length of this line segment.
        /// </summary>
        public double Length
        {
            get
            {
                return (P1 - P0).Length;
            }
        }

        /// <summary>
        /// Return the ray equivalent of this line segment.
        /// </summary>
        public Ray3 Ray
        {
            get
            {
                return new Ray3(P0, Direction);
            }
        }

        public LineSegment3(Vector3d p0, Vector3d p1)
        {
            P0 = p0;
            P1 = p1;
        }
    }

    public class Plane3
    {
        public Vector3d Normal;
        public Vector3d Point;

        public Plane3(Vector3d normal, Vector3d point)
        {
            Normal = normal;
            Point = point;
        }

        /// <summary>
        /// Retrieve the vector 3 position of intersection.
        /// </summary>
        public Vector3d Intersect(Ray3 ray)
        {
            // diff is the origin's offset from the plane along Normal and d =
            // |diff|²/(diff·direction); the result lies on the plane only for a unit Normal. E.g.
            // normal (0,0,1) through the origin, ray from (0,0,5) along (0,0,-1): d = -5, result
            // (0,0,0).
            Vector3d diff = (ray.Origin - Point).Dot(Normal) * Normal;
            double numerator = diff.LengthSquared;
            double denominator = diff.Dot(ray.Direction);
            var d = numerator / denominator;
            return ray.Origin - d * ray.Direction;
        }
    }

    public static class PolygonFactory
    {
        public static IPolygon<TVector> GetPolygon<TVector>(List<TVector> vertices)
            where TVector : IV<TVector>
        {
            // Matches only when the type argument is exactly the IV2 or IV3 interface; any other
            // type, including a concrete vector type, throws.
            if (typeof(TVector) == typeof(IV2))
            {
                return new Polygon(vertices.Select(i => (i as IV2).GetNumericValue()).ToArray()) as IPolygon<TVector>;
            }
            else if (typeof(TVector) == typeof(IV3))
            {
                return new Polygon3(vertices.Select(i => (i as IV3).GetNumericValue()).ToArray()) as IPolygon<TVector>;
            }
            throw new Exception("Must be 2D or 3D points only.");
        }
    }
}
