/*
 * Builds a real-valued trend from either parallel x and y arrays or an array of Vector2d points.
 */
using System.Linq;

namespace ObservatoryLib
{
    public class Trend : Trend<Real, Real>
    {
        public Trend(double[] x, double[] y) : base(MakePoints(x, y))
        {
        }

        public Trend(Vector2d[] values) : base(values.Select(i => new V2<Real, Real>(i.X, i.Y)).ToArray())
        {
        }

        static V2<Real, Real>[] MakePoints(double[] x, double[] y)
        {
            V2<Real, Real>[] points = new V2<Real, Real>[x.Length];
            // The point count follows x, so y must be at least as long, and any extra y values are
            // ignored.
            for (int i = 0; i < x.Length; i++)
            {
                points[i] = new V2<Real, Real>(x[i], y[i]);
            }
            return points;
        }
    }
}
