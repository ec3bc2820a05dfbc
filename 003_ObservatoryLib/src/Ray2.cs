/*
 * A 2D ray with a unit direction, offering line intersection, projection onto the ray's line, and
 * conversion between points and signed distances along it.
 */
namespace ObservatoryLib
{
    public class Ray2
    {
        public Vector2d Origin { get; private set; }
        public Vector2d Direction { get; private set; }

        /// <summary>
        /// Direction is stored unitized, which IntersectionPoint relies on when it compares
        /// directions and scales by dot products.
        /// </summary>
        public Ray2(Vector2d Origin, Vector2d Direction)
        {
            this.Origin = Origin;
            this.Direction = Direction.Unitize();
        }

        /// <summary>
        /// Treats both rays as infinite lines and returns the point on other's line where it meets
        /// this line; that point may lie behind either origin. dot2 is the perpendicular from
        /// other.Origin to this line, and dividing its length by the cosine between it and
        /// other.Direction gives the distance to travel along other. Exactly parallel or opposite
        /// directions return NaN coordinates.
        /// </summary>
        public Vector2d IntersectionPoint(Ray2 other)
        {
            if (Origin == other.Origin)
                return Origin;
            if (Direction == other.Direction || Direction == -1 * other.Direction)
                return new Vector2d(double.NaN, double.NaN);
            var cd = other.Origin - Origin;
            var dot1 = cd.Dot(Direction);
            //this should be projection onto normal
            var dot2 = (dot1 * Direction) - cd;
            // other.Origin already lies on this line.
            if (dot2.Length == 0)
                return other.Origin;
            var len = dot2.Length / dot2.Unitize().Dot(other.Direction);
            return other.Origin + (other.Direction * len);
        }

        /// <summary>
        /// Subtracts the component of v - Origin along the right perpendicular, leaving a point on
        /// the ray's line, whether ahead of or behind the origin.
        /// </summary>
        public Vector2d ProjectOntoRay(Vector2d v)
        {
            var normal = Direction.RightPerpendicular();
            var dot = (v - Origin).Dot(normal);
            return v - (normal * dot);
        }

        /// <summary>
        /// Signed: negative for points behind Origin.
        /// </summary>
        public double DistanceAlong(Vector2d v)//this is a scalar projection.
        {
            return (v - Origin).Dot(Direction);
        }


        /// <summary>
        /// Inverse of DistanceAlong for points on the line: XyAtDistance(DistanceAlong(p)) returns
        /// p when p is on it.
        /// </summary>
        public Vector2d XyAtDistance(double dist)
        {
            return Origin + dist * Direction;
        }

        public override string ToString()
        {
            return Origin.ToString() + "->" + Direction.ToString();
        }
    }
}
