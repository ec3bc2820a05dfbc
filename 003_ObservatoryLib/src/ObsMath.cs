using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Numeric helpers: finiteness checks, evenly spaced sequences, simple statistics and
    /// distributions, and a few geometric routines.
    /// </summary>
    public static class ObsMath
    {
        /// <summary>
        /// True when the value is finite: neither NaN nor an infinity.
        /// </summary>
        public static bool IsOK(this double v)
        {
            return !double.IsNaN(v) && !double.IsInfinity(v);
        }

        /// <summary>
        /// A value that is present and finite.
        /// </summary>
        public static bool IsOk(this double? v)
        {
            return v.HasValue && v.Value.IsOK();
        }

        /// <summary>
        /// count values evenly spaced from min to max, both ends included; one value gives min and
        /// a count below one gives none.
        /// </summary>
        public static IEnumerable<double> Linspace(double min, double max, int count)
        {
            if (count == 1)
                yield return min;
            for (int i = 0; i < count && count > 1; i++)
                yield return min + (max - min) * i / (count - 1);
        }

        /// <summary>
        /// min, min + spacing, min + 2 spacing ... up to and including max, and a value that
        /// passes max only by rounding. A spacing that is not positive gives only min.
        /// </summary>
        public static IEnumerable<double> RegularSpacing(double min, double max, double spacing)
        {
            if (!(spacing > 0))
            {
                if (min <= max)
                    yield return min;
                yield break;
            }
            for (long i = 0; min + i * spacing <= max + 1e-9 * spacing; i++)
                yield return min + i * spacing;
        }

        /// <summary>
        /// count angles evenly spaced over [0, 2 pi), starting at 0.
        /// </summary>
        public static IEnumerable<double> TwoPiPhases(int count)
        {
            for (int i = 0; i < count; i++)
                yield return 2.0 * Math.PI * i / count;
        }

        /// <summary>
        /// The smallest power of two that is at least v (1 for v below 2), e.g. 300 gives 512.
        /// </summary>
        public static int NextHigherPowerOfTwo(int v)
        {
            int p = 1;
            while (p < v)
                p <<= 1;
            return p;
        }

        /// <summary>
        /// Sample standard deviation (n - 1 in the denominator); 0 for fewer than two values.
        /// </summary>
        public static double StandardDeviation(IEnumerable<double> values)
        {
            var list = values as IList<double> ?? values.ToList();
            int n = list.Count;
            if (n < 2)
                return 0;
            double mean = list.Average();
            double sumSq = 0;
            foreach (var v in list)
                sumSq += (v - mean) * (v - mean);
            return Math.Sqrt(sumSq / (n - 1));
        }

        /// <summary>
        /// Cumulative distribution of a normal distribution with the given sigma and mean.
        /// </summary>
        public static double NormalCDF(double x, double sigma, double mean)
        {
            return 0.5 * (1 + Erf((x - mean) / (sigma * Math.Sqrt(2))));
        }

        /// <summary>
        /// Cumulative distribution of a Rayleigh distribution with scale sigma; 0 below x = 0.
        /// </summary>
        public static double RayleightCDF(double x, double sigma)
        {
            if (x <= 0)
                return 0;
            return 1 - Math.Exp(-x * x / (2 * sigma * sigma));
        }

        /// <summary>
        /// The error function (Abramowitz and Stegun 7.1.26, absolute error below 1.5e-7).
        /// </summary>
        static double Erf(double x)
        {
            double sign = x < 0 ? -1 : 1;
            x = Math.Abs(x);
            double t = 1.0 / (1.0 + 0.3275911 * x);
            double y = 1.0 - (((((1.061405429 * t - 1.453152027) * t) + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-x * x);
            return sign * y;
        }

        /// <summary>
        /// The smallest X and the smallest Y of the vectors; no vectors give (0, 0).
        /// </summary>
        public static Vector2d ComponentWiseMin(IEnumerable<Vector2d> v)
        {
            v = v.DefaultIfEmpty();
            return new Vector2d(v.Min(i => i.X), v.Min(i => i.Y));
        }

        /// <summary>
        /// The largest X and the largest Y of the vectors; no vectors give (0, 0).
        /// </summary>
        public static Vector2d ComponentWiseMax(IEnumerable<Vector2d> v)
        {
            v = v.DefaultIfEmpty();
            return new Vector2d(v.Max(i => i.X), v.Max(i => i.Y));
        }

        /// <summary>
        /// Indices of the points on the 2D convex hull (Andrew's monotone chain), counter-clockwise;
        /// points on a hull edge between two corners are left out.
        /// </summary>
        public static List<int> ConvexHull(Vector2d[] points)
        {
            var order = Enumerable.Range(0, points.Length)
                .OrderBy(i => points[i].X).ThenBy(i => points[i].Y).ToList();
            if (order.Count < 3)
                return order;

            Func<int, int, int, double> cross = (o, a, b) =>
                (points[a].X - points[o].X) * (points[b].Y - points[o].Y) - (points[a].Y - points[o].Y) * (points[b].X - points[o].X);

            var hull = new List<int>();
            // Lower hull left to right, then upper hull right to left.
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var i in order)
                {
                    while (hull.Count >= start + 2 && cross(hull[hull.Count - 2], hull[hull.Count - 1], i) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(i);
                }
                hull.RemoveAt(hull.Count - 1);
                order.Reverse();
            }
            return hull;
        }

        /// <summary>
        /// count points on a circle, evenly spaced from angle 0 counter-clockwise; the loop is not
        /// closed (the first point is not repeated).
        /// </summary>
        public static List<Vector2d> PointsAlongCircle(Vector2d center, double radius, int count)
        {
            return TwoPiPhases(count)
                .Select(t => center + radius * new Vector2d(Math.Cos(t), Math.Sin(t)))
                .ToList();
        }

        /// <summary>
        /// The item with the highest score (the first of equal ones); default for no items.
        /// </summary>
        public static T Maximize<T>(this IEnumerable<T> items, Func<T, double> score)
        {
            T best = default(T);
            double bestScore = double.NegativeInfinity;
            bool any = false;
            foreach (var i in items)
            {
                double s = score(i);
                if (!any || s > bestScore)
                {
                    best = i;
                    bestScore = s;
                    any = true;
                }
            }
            return best;
        }

        /// <summary>
        /// One size per element of x, all equal to size.
        /// </summary>
        public static double?[] ToSizes<T>(this T[] x, double size)
        {
            return x.Select(i => (double?)size).ToArray();
        }

        /// <summary>
        /// Splits the rotation from start to finish into two axis-angle steps applied in turn:
        /// the first turns start's third column (the view direction) onto finish's, the second
        /// turns about that direction to bring the second column (up) onto finish's. Rotating
        /// start by angle1 about axis1 and then by angle2 about axis2 gives finish.
        /// </summary>
        public static void RotateMatrixFromStartToFinish(Matrix3 start, Matrix3 finish,
            out Vector3d axis1, out Vector3d axis2, out double angle1, out double angle2)
        {
            var fromDir = VectorExtensions.Unitize(start.Column3);
            var toDir = VectorExtensions.Unitize(finish.Column3);

            angle1 = VectorExtensions.AngleBetween(fromDir, toDir);
            axis1 = VectorExtensions.Cross(fromDir, toDir);
            if (axis1.Length < 1e-12)
            {
                // Parallel or opposite directions: any axis perpendicular to the direction serves;
                // start's up vector is one.
                axis1 = start.Column2;
            }

            var upAfterFirst = Matrix3.RotationAboutAxis(axis1, angle1) * start.Column2;
            var up = finish.Column2;
            axis2 = toDir;
            angle2 = Math.Atan2(VectorExtensions.Dot(VectorExtensions.Cross(upAfterFirst, up), toDir),
                                VectorExtensions.Dot(upAfterFirst, up));
        }
    }
}
