/*
 * Checks by hand-worked numbers the statistics from samples, what happens with too few samples or
 * zero-sum weights, the edges and counts of histogram bins, and the figures in the stats box.
 */
using System;
using System.Collections.Generic;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Mean, median, spread and standard error from samples, and the cases with too few
    /// samples or zero weights.
    /// </summary>
    public class StatisticsTests
    {
        [Fact]
        public void FromSamplesGivesMeanMedianSpreadAndError()
        {
            // The deviations from 2.5 square to 2.25, 0.25, 0.25 and 2.25, which add up to 5.
            // Dividing by n - 1 = 3 gives the variance, and the standard error is the deviation
            // over √4 = 2.
            var m = Measurement.FromSamples(new List<double> { 1, 2, 3, 4 });

            Assert.Equal(2.5, m.value.Value, 10);
            Assert.Equal(2.5, m.median.Value, 10);
            Assert.Equal(Math.Sqrt(5.0 / 3.0), m.standardDeviation.Value, 10);
            Assert.Equal(Math.Sqrt(5.0 / 3.0) / 2, m.standardError.Value, 10);
            Assert.Equal(4, m.numberOfSamples);
        }

        [Fact]
        public void TooFewSamplesLeaveTheSpreadUnset()
        {
            // No samples gives no value. One sample has a value but no spread, since n - 1 is 0.
            var none = Measurement.FromSamples(new List<double>());
            var one = Measurement.FromSamples(new List<double> { 7 });

            Assert.Null(none.value);
            Assert.Equal(0, none.numberOfSamples);
            Assert.Equal(7, one.value);
            Assert.Null(one.standardDeviation);
        }

        [Fact]
        public void WeightsSummingToZeroThrow()
        {
            // Weights 1 and -1 add up to zero, so no weighted mean exists.
            Assert.ThrowsAny<Exception>(() => Measurement.FromSamples(new List<double> { 1, 2 }, new List<double> { 1, -1 }));
        }

        [Fact]
        public void BinningIsHalfOpenAndCountsOutOfRangeValues()
        {
            // Bins of width 1 aligned to 0 over [0.5, 3.5): edges 0..4, four bins.
            var spec = new BinSpec(0, 1, 0.5, 3.5);
            // 0.2 lies below 0.5, and 3.5 and 9 lie above, so the upper bound is excluded. 0.5
            // goes in [0, 1), 1.0 and 1.9 in [1, 2) and 3.49 in [3, 4).
            var binned = BinnedValues.Calculate(new[] { 0.2, 0.5, 1.0, 1.9, 3.49, 3.5, 9 }, spec);

            Assert.Equal(new double[] { 0, 1, 2, 3, 4 }, spec.EndPoints());
            // A range inside one bin still gives two whole bins on the same grid.
            Assert.Equal(new double[] { 0, 1, 2 }, new BinSpec(0, 1, 0.2, 0.7).EndPoints());
            Assert.Equal(new double[] { 1, 2, 0, 1 }, binned.Counts);
            Assert.Equal(1, binned.NumBelow);
            Assert.Equal(2, binned.NumAbove);
            // 50 values give 8 bins and a million give 100.
            Assert.Equal(8, BinSpec.DefaultNumberOfBins(50));
            Assert.Equal(100, BinSpec.DefaultNumberOfBins(1000000));
        }
    
        [Fact]
        public void StatsBoxFiguresComeFromTheValuesInsideTheFilter()
        {
            var values = new double[] { 1, 2, 3, 4, 10 };

            var all = HistogramStats.FromValues(Colors.Blue, values);
            var filtered = HistogramStats.FromValues(Colors.Blue, values, 2, 4);
            var none = HistogramStats.FromValues(Colors.Blue, values, 20, 30);

            // The mean is 20 / 5 = 4. Deviations of -3, -2, -1, 0 and 6 square to a total of 50,
            // and 50 / 4 = 12.5, whose root is the spread.
            Assert.Equal(new double[] { 5, 4, 3, 1, 10 }, new[] { all.Count, all.Mean, all.Med, all.Min, all.Max });
            Assert.Equal(Math.Sqrt(12.5), all.Std, 10);
            Assert.Equal(9, all.Range);
            // The filter keeps its lower bound and drops its upper one.
            Assert.Equal(new double[] { 2, 2.5, 2.5, 2, 3 }, new[] { filtered.Count, filtered.Mean, filtered.Med, filtered.Min, filtered.Max });
            // When no value is inside the filter, the count is 0 and the mean is NaN, with no
            // exception.
            Assert.Equal(0, none.Count);
            Assert.True(double.IsNaN(none.Mean));
        }
}
}
