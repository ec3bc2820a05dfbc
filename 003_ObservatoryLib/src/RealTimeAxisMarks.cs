using System;
using System.Collections.Generic;
using System.Linq;


namespace ObservatoryLib
{
    /// <summary>A tick mark description for Time axes, using AxisDemarcations to calculate the best options.</summary>
    public class RealTimeAxisMarks : IAxisDemarcations
    {
        public TickSet AllTicks(AxisMarkSpec spec)
        {
            //Calculate the right demarcations:
            DateTime mindt = DataFormatExtensions.TimeValue(spec.Min);
            DateTime maxdt = DataFormatExtensions.TimeValue(spec.Max);
            AxisDemarcations dms = AxisDemarcations.TimeDemarcations(mindt, maxdt);

            //Handle odd case:
            //If only major points exist, we cannot draw minor ticks because there is no interval.
            bool onlyMajorPoints = dms.Intervals.Any(i => i.IsMajor);
            bool anyMinorPoints = dms.Intervals.Any(i => i.IsMinor);
            
            //We can then draw the points as though they were intervals, using the MAJOR length and thickness.
            //(Only necessary for ticks, as interval labels are defined independently).

            //Draw points.
            List<Tick> ticks = new List<Tick>();
            foreach (DemarcationPoint p in dms.Points)
            {
                TickSettings s = p.IsMajor ? spec.Major : spec.Minor;
                double length = s.Length;
                // With major intervals and no minor ones, point ticks are flipped to the other
                // side of the axis.
                if (onlyMajorPoints && !anyMinorPoints) { length *= -1; }
                ticks.Add(new Tick(p.Value, 0, length, s.PixelThickness, s.Color));
            }
            //Draw intervals, as vertical ticks at the boundaries:
            foreach (DemarcationInterval li in dms.Intervals)
            {
                TickSettings s = li.IsMajor ? spec.Major : spec.Minor;
                double length = s.Length;
                // Minor interval bounds are drawn on the opposite side of the axis from major
                // ones.
                if (!li.IsMajor) { length *= -1; }
                ticks.Add(new Tick(li.MinValue, 0, length, s.PixelThickness, s.Color));
                ticks.Add(new Tick(li.MaxValue, 0, length, s.PixelThickness, s.Color));
            }

            //Create the right labels:
            TickLabel[] pointLabels = PointTickLabels(dms.Points);
            TickLabel[] intervalLabels = IntervalTickLabels(dms.Intervals, spec.Min, spec.Max);
            TickLabel[] labels = pointLabels.Concat(intervalLabels).ToArray();

            //Done.
            return new TickSet(ticks.ToArray(), labels);
        }

        /// <summary>Creates tick labels for point-defined demarcation points.</summary>
        /// <param name="points">All of the points; some are major and some are minor.</param>
        public TickLabel[] PointTickLabels(List<DemarcationPoint> points)
        {
            TickLabel[] tls = new TickLabel[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                tls[i] = GetTickLabel(points[i]);
            }
            return tls;
        }

        /// <summary>Creates tick labels for interval-defined demarcation points.
        /// Keeps labels visible around the middle of available data.</summary>
        /// <param name="intervals">All of the intervals, some of which are major and some of which are minor.</param>
        public TickLabel[] IntervalTickLabels (List<DemarcationInterval> intervals, double dataMin, double dataMax)
        {
            TickLabel[] tls = new TickLabel[intervals.Count];
            for(int i = 0; i<intervals.Count; i++)
            {
                tls[i] = GetTickLabel(intervals[i], dataMin, dataMax);
            }
            return tls;
        }

        /// <summary>Tick label for individual plot-defining points.</summary>
        public static TickLabel GetTickLabel(DemarcationPoint p)
        {
            return new TickLabel(p.Value, p.Value, p.Value, p.Identifier, PointStandoffFactor());
        }

        /// <summary>Tick label for an interval defining the start, middle, or end of a cycle.</summary>
        private TickLabel GetTickLabel(DemarcationInterval di, double dataMin, double dataMax)
        {
            // The interval label sits at the interval's midpoint, clamped to the data range. A
            // partly visible interval is still labelled inside the view, and its own bounds limit
            // how far it may move.
            double center = ((di.MinValue + di.MaxValue) / 2).Clamp(dataMin, dataMax);
            return new TickLabel(center, di.MinValue, di.MaxValue, di.Identifier, IntervalStandOffFactor(di.Level));
        }

        /// <summary>Multipled from the standard stand off from the axis to position the center label for charts defined
        /// by points.</summary>
        private static double PointStandoffFactor()
        {
            return 0; //No difference as points define everything.
        }

        /// <summary>Multiplies the standard stand off from the axis for positioning intervals-based labels.</summary>
        private static double IntervalStandOffFactor(DemarcationLevel lvl)
        {
            // Major-level interval labels sit one standoff row farther out than minor ones. Any
            // other level throws.
            if(lvl == DemarcationLevel.Minor)
            {
                return 0;
            } else if (lvl == DemarcationLevel.Major)
            {
                return 1;
            } else
            {
                throw new Exception("Tick type is not supported.");
            }
        }
    }
}
