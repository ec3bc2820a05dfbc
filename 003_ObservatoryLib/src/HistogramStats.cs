/*
 * Summarizes a set of doubles for one color. FromValues keeps only values in the half-open range
 * [min, max), then fills a HistogramStats with their count, mean, median, min, max and standard
 * deviation. An empty selection gives count 0 and NaN for every statistic.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Contains any statistics related to a collect of histograms,
    /// or any data set that requires a color to divide it.
    /// </summary>
    public struct HistogramStats
    {
        public Color Color;
        public int Count;
        public double Mean, Med, Min, Max, Std;
        /// <summary>
        /// Derived on each read, so it follows later edits to Max or Min; for empty stats it is
        /// NaN.
        /// </summary>
        public double Range => Max - Min;

        public HistogramStats(Color color, int count, double mean, double med, double min, double max, double std)
        {
            this.Color = color;
            this.Count = count;
            Mean = mean;
            Min = min;
            Max = max;
            Std = std;
            Med = med;
        }
        /// <summary>
        /// Omitted bounds fall back to double.MinValue and double.MaxValue.
        /// </summary>
        public static HistogramStats FromValues(Color color, double[] source, double? min = null, double? max = null)
        {
            var minV = min == null ? double.MinValue : min.Value;
            var maxV = max == null ? double.MaxValue : max.Value;

            var subset = new List<double>();

            for (int i = 0; i < source.Length; i++)
            {
                var e = source[i];
                // Lower bound is inclusive and upper exclusive: with min 2 and max 5, values 2 and
                // 4.9 are kept but 5 is not. NaN entries fail both comparisons, so they are never
                // kept.
                if (e >= minV && e < maxV)
                    subset.Add(e);
            }

            // if no values were picked, tell it!
            if (subset.Count == 0)
                return new HistogramStats(color, 0, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

            // The median and standard deviation are computed on the filtered subset, not the full
            // source.
            return new HistogramStats(color, 
                subset.Count, 
                subset.Average(),
                Measurement.Median(subset),
                subset.Min(), 
                subset.Max(),
                ObsMath.StandardDeviation(subset));
        }
    }

}
