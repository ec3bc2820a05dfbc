/*
 * Cycles each trend display-setting enum to its next value, and converts between the points/lines
 * setting and its two boolean flags. Each Next method walks a fixed loop that returns to its
 * start, so repeated calls rotate through every value it lists. Any value not in its switch, such
 * as an out-of-range integer cast to the enum, throws. FromPointLines is the single place that
 * maps the two flags to the enum. WithPoints and WithLines read the flag they keep from the
 * current value and rebuild the setting through FromPointLines.
 */
using System;

namespace ObservatoryLib
{
    public static class TrendExtensions
    {

        /// <summary>
        /// Toggles between the two aggregations: Mean goes to Median and back again.
        /// </summary>
        public static TrendAggregation Next(this TrendAggregation t)
        {
            switch (t)
            {
                case TrendAggregation.Mean: return TrendAggregation.Median;
                case TrendAggregation.Median: return TrendAggregation.Mean;
            }
            throw new Exception("unknown trend aggregation " + t.ToString());
        }

        /// <summary>
        /// Three-step cycle: None, StdDev, StdError, then back to None.
        /// </summary>
        public static TrendVarianceIndication Next(this TrendVarianceIndication t)
        {
            switch (t)
            {
                case TrendVarianceIndication.None: return TrendVarianceIndication.StdDev;
                case TrendVarianceIndication.StdDev: return TrendVarianceIndication.StdError;
                case TrendVarianceIndication.StdError: return TrendVarianceIndication.None;
            }
            throw new Exception("unknown trend variance indication " + t.ToString());
        }

        /// <summary>
        /// Seven-step cycle in the order of the cases below, with MultiDensities wrapping back to
        /// None.
        /// </summary>
        public static TrendVarianceStyle Next(this TrendVarianceStyle t)
        {
            switch (t)
            {
                case TrendVarianceStyle.None: return TrendVarianceStyle.Ticks;
                case TrendVarianceStyle.Ticks: return TrendVarianceStyle.TicksAndCaps;
                case TrendVarianceStyle.TicksAndCaps: return TrendVarianceStyle.Band;
                case TrendVarianceStyle.Band: return TrendVarianceStyle.Terrace;
                case TrendVarianceStyle.Terrace: return TrendVarianceStyle.Density;
                case TrendVarianceStyle.Density: return TrendVarianceStyle.MultiDensities;
                case TrendVarianceStyle.MultiDensities: return TrendVarianceStyle.None;
            }
            throw new Exception("unknown trend variance style " + t.ToString());
        }

        /// <summary>
        /// Four-step cycle starting from Both: Both, Lines, Points, Neither, then back to Both.
        /// </summary>
        public static TrendPointsOrLines Next(this TrendPointsOrLines t)
        {
            switch (t)
            {
                case TrendPointsOrLines.Both: return TrendPointsOrLines.Lines;
                case TrendPointsOrLines.Lines: return TrendPointsOrLines.Points;
                case TrendPointsOrLines.Points: return TrendPointsOrLines.Neither;
                case TrendPointsOrLines.Neither: return TrendPointsOrLines.Both;
            }
            throw new Exception("unknown trend points/lines " + t.ToString());
        }

        /// <summary>
        /// Four-step cycle: Hide, SourceOnly, TrendOnly, SourceAndTrend, then back to Hide.
        /// </summary>
        public static TrendVisibility Next(this TrendVisibility t)
        {
            switch (t)
            {
                case TrendVisibility.Hide: return TrendVisibility.SourceOnly;
                case TrendVisibility.SourceOnly: return TrendVisibility.TrendOnly;
                case TrendVisibility.TrendOnly: return TrendVisibility.SourceAndTrend;
                case TrendVisibility.SourceAndTrend: return TrendVisibility.Hide;
            }
            throw new Exception("unknown trend visibility " + t.ToString());
        }


        public static TrendPointsOrLines FromPointLines(bool points, bool lines)
        {
            // Both is checked first so that (true, true) does not fall into the Points branch.
            if (points && lines) return TrendPointsOrLines.Both;
            if (points) return TrendPointsOrLines.Points;
            if (lines) return TrendPointsOrLines.Lines;
            return TrendPointsOrLines.Neither;
        }

        public static bool ShowingPoints(this TrendPointsOrLines t)
        {
            return t == TrendPointsOrLines.Points || t == TrendPointsOrLines.Both;
        }

        public static bool ShowingLines(this TrendPointsOrLines t)
        {
            return t == TrendPointsOrLines.Lines || t == TrendPointsOrLines.Both;
        }

        public static TrendPointsOrLines WithPoints(this TrendPointsOrLines t, bool points)
        {
            // Example: Points with points false keeps lines false, giving Neither, while Both with
            // points false gives Lines.
            return FromPointLines(points, t.ShowingLines());
        }

        public static TrendPointsOrLines WithLines(this TrendPointsOrLines t, bool lines)
        {
            return FromPointLines(t.ShowingPoints(), lines);
        }

        /// <summary>
        /// SourceAndTrend counts as showing the trend as well as the source, and Hide shows
        /// neither.
        /// </summary>
        public static bool ShowTrend(this TrendVisibility t)
        {
            return t == TrendVisibility.TrendOnly || t == TrendVisibility.SourceAndTrend;
        }

        public static bool ShowSource(this TrendVisibility t)
        {
            return t == TrendVisibility.SourceAndTrend || t == TrendVisibility.SourceOnly;
        }

    }
}
