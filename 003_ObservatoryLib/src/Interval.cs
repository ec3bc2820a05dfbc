/*
 * A half-open numeric range from Min to Max, with its midpoint and a three-decimal text form.
 */
using System.Runtime.CompilerServices;

namespace ObservatoryLib
{
    public struct Interval
    {
        public readonly double Min;
        public readonly double Max;

        public Interval(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Center => (Min + Max) / 2.0;

        public bool Contains(double value)
        {
            // Min is included and Max excluded, so 1 to 3 contains 2 but not 3, and a range with
            // Min at or above Max contains nothing.
            return value >= Min && value < Max;
        }

        public override string ToString()
        {
            return $"{Min.ToString("f3")},{Max.ToString("f3")}";
        }
    }
}
