/*
 * Builds a time-based trend by pairing each DateTime with the value at the same index.
 */
using System;

namespace ObservatoryLib
{
    public class TimeTrend : Trend<RealTime, Real>
    {

        public TimeTrend(DateTime[] times, double[] values): base(MakePoints(times, values))
        {
        }
        
        static V2<RealTime, Real>[] MakePoints(DateTime[] times, double[] values)
        {
            V2<RealTime, Real>[] points = new V2<RealTime, Real>[times.Length];
            // The point count follows times, so values must be at least as long, and any extra
            // values are ignored.
            for (int i = 0; i < times.Length; i++)
            {
                points[i] = new V2<RealTime, Real>((RealTime)times[i], values[i]);
            }
            return points;
        }
    }

}
