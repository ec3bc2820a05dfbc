using System;
using System.Linq;

namespace ObservatoryLib
{
    public static class CornerRounding
    {
        /// <summary>
        /// Given the internal angle between two lines, is the distance from the corner that a circle touching both lines will approach.
        /// </summary>
        public static double DistanceFromCorner(double theta)
        {
            // The angle is reduced into [0, π), so both 0 and π give a distance of 0.
            theta = theta % Math.PI;
            if (theta == 0) return 0;

            var sin = Math.Sin(theta);
            var cos = Math.Cos(theta);
            // The result is cot(θ/2) = (1 + cos θ) / sin θ, which is 1 for θ = π/2.
            return (1 + cos) / sin;
        }

        /// <summary>
        /// Given two line segments that describe two sides of a triangle, compute the inner arc that describes the given radius as it moves
        /// tangent to those two line segments.
        /// </summary>
        public static Arc InnerArc(Vector2d p0, Vector2d p1, Vector2d p2, double radius)
        {
            var dirA = (p0 - p1).Unitize();
            var dirB = (p2 - p1).Unitize();

            // The two directions are unit vectors, so the dot product is the cosine of the corner
            // angle.
            double angle = Math.Acos(dirA.Dot(dirB));
            double trigConstant = DistanceFromCorner(angle) * radius;

            var pA = p1 + (dirA * trigConstant);
            var pB = p1 + (dirB * trigConstant);

            // The normal to dirA is flipped, if needed, to point toward dirB, so the centre lies
            // inside the corner.
            var direction = new Vector2d(dirA.Y, -dirA.X);
            if (direction.Dot(dirB) < 0) direction *= -1;

            var center = pA + (direction * radius);

            var ta = pA - center;
            var tb = pB - center;

            var aa = Math.Atan2(ta.Y, ta.X);
            var ab = Math.Atan2(tb.Y, tb.X);

            // Atan2 returns values in (-π, π], so an arc that crosses ±π is reported as the span
            // the long way round.
            return new Arc(radius, center, Math.Min(aa, ab), Math.Max(aa, ab));
        }

        public class Arc
        {
            public double Radius { get; private set; }
            public Vector2d Center { get; private set; }
            public double MinAngle { get; private set; }
            public double MaxAngle { get; private set; }

            public Arc(double radius, Vector2d center, double minAngle, double maxAngle)
            {
                Radius = radius;
                Center = center;
                MinAngle = minAngle;
                MaxAngle = maxAngle;
            }
        }
    }
}
