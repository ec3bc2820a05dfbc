/*
 * Checks with fixed examples how numeric and calendar ticks are chosen and labelled, how numbers
 * are shortened into labels, and how RealTime stands for a date as a number.
 */
using System;
using System.Linq;
using ObservatoryLib;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Numeric and calendar tick labels, and RealTime's numeric value for dates.
    /// </summary>
    public class AxisLabellingTests
    {
        [Fact]
        public void NumericTicksFallOnGoodNumbers()
        {
            // Across 130 to 1000 with 7 asked for, the asserted majors are 200 to 800, so neither
            // end of the range is itself a major tick.
            var ticks = AxisDemarcations.NumericDemarcations(130, 1000, 7).ToList();

            var majors = ticks.Where(t => t.IsMajor).ToList();
            Assert.Equal(new double[] { 200, 400, 600, 800 }, majors.Select(t => t.Value));
            Assert.Equal(new[] { "200", "400", "600", "800" }, majors.Select(t => t.Identifier));
            // Minor ticks every 50 also fill the stretch below the first major.
            Assert.Contains(ticks, t => t.IsMinor && t.Value == 150);
            // A zero-width range gives no ticks. A NaN bound throws only when the sequence is
            // enumerated, which is why ToList is there.
            Assert.Empty(AxisDemarcations.NumericDemarcations(5, 5, 7));
            Assert.Throws<Exception>(() => AxisDemarcations.NumericDemarcations(0, double.NaN, 7).ToList());
        }

        [Fact]
        public void GoodStringSwitchesToPowersForTinyAndHugeValues()
        {
            // 0.005 becomes "5E-3" and 1500000 becomes "1.5E6". With places: 2, 0.1 + 0.2, which
            // is just above 0.3 as a double, prints as "0.3".
            Assert.Equal("5E-3", AxisDemarcations.GoodString(0.005));
            Assert.Equal("1.5E6", AxisDemarcations.GoodString(1500000));
            Assert.Equal("0.3", AxisDemarcations.GoodString(0.1 + 0.2, places: 2));
        }

        [Fact]
        public void CalendarLabelsFollowTheSpan()
        {
            var months = AxisDemarcations.TimeDemarcations(new DateTime(2024, 1, 10), new DateTime(2024, 7, 20));
            var years = AxisDemarcations.TimeDemarcations(new DateTime(2000, 1, 1), new DateTime(2020, 1, 1));

            Assert.Equal("Jan '24", months.Intervals.First().Identifier);
            // 10 January to 20 July is covered by seven month intervals, January to July, and the
            // first is labelled "Jan '24".
            Assert.Equal(7, months.Intervals.Count);
            Assert.Contains(years.Points, p => p.Identifier == "2010");
        }

        [Fact]
        public void RealTimeKeepsTheDateThroughItsNumericValue()
        {
            RealTime a = new DateTime(2024, 3, 1, 12, 0, 0);
            RealTime b = new DateTime(2024, 3, 3, 12, 0, 0);

            // Halfway between noon on 1 March and noon on 3 March is noon on 2 March.
            Assert.Equal(new DateTime(2024, 3, 2, 12, 0, 0), a.FracToOther(b, 0.5).Time);
            Assert.Equal(a.Time, a.Min(b).Time);
            Assert.True(a.Value < b.Value);
        }
    }
}
