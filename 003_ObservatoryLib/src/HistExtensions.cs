/*
 * Extension methods for the two display-mode enums. Next steps each enum through a fixed cycle, so
 * repeated calls return to the start, and AxisLabel names the y axis. GetValueForCount converts a
 * raw bin count into the quantity plotted for a HistCountingMode. Any enum value not listed in a
 * switch throws.
 */
using System;

namespace ObservatoryLib
{
    public static class HistExtensions
    {
        public static HistCountingMode Next(this HistCountingMode mode)
        {
            switch(mode)
            {
                case HistCountingMode.Literal:
                    return HistCountingMode.Fraction;
                case HistCountingMode.Fraction:
                    return HistCountingMode.FractionOfTotal;
                case HistCountingMode.FractionOfTotal:
                    return HistCountingMode.Percent;
                case HistCountingMode.Percent:
                    return HistCountingMode.PercentOfTotal;
                case HistCountingMode.PercentOfTotal:
                    return HistCountingMode.Literal;
            }

            throw new Exception("Unknown hist counting mode " + mode.ToString());
        }

        public static string AxisLabel(this HistCountingMode mode)
        {
            switch (mode)
            {
                case HistCountingMode.Literal:
                    return "Counts";
                case HistCountingMode.Fraction:
                    return "Fraction";
                case HistCountingMode.FractionOfTotal:
                    return "Fraction of Total";
                case HistCountingMode.Percent:
                    return "%";
                case HistCountingMode.PercentOfTotal:
                    return "% of total";
            }
            throw new Exception("Unknown hist counting mode " + mode.ToString());
        }

        /// <summary>
        /// Cycle: None, TotalOnly, Individually, then back to None.
        /// </summary>
        public static OutOfRangeIndicationMode Next(this OutOfRangeIndicationMode mode)
        {
            switch (mode)
            {
                case OutOfRangeIndicationMode.None:
                    return OutOfRangeIndicationMode.TotalOnly;
                case OutOfRangeIndicationMode.TotalOnly:
                    return OutOfRangeIndicationMode.Individually;
                case OutOfRangeIndicationMode.Individually:
                    return OutOfRangeIndicationMode.None;
            }

            throw new Exception("Unknown out of range mode " + mode.ToString());
        }

        /// <summary>
        /// numInSet is the size of the count's own data set and numTotal the size of all sets
        /// combined. For count 5, numInSet 20 and numTotal 50, Fraction gives 0.25, FractionOfTotal
        /// 0.1, Percent 25 and PercentOfTotal 10. A zero denominator yields NaN or infinity from
        /// double division rather than an exception.
        /// </summary>
        public static double GetValueForCount(this HistCountingMode mode, double count, double numInSet, double numTotal)
        {
            switch (mode)
            {
                case HistCountingMode.Literal:
                    return count;
                case HistCountingMode.Fraction:
                    return count / numInSet;
                case HistCountingMode.FractionOfTotal:
                    return count / numTotal;
                case HistCountingMode.Percent:
                    return (count / numInSet) * 100;
                case HistCountingMode.PercentOfTotal:
                    return (count / numTotal) * 100;
                   
            }

            throw new Exception("Unrecognized counting mode " + mode.ToString());
        }
    }
}
