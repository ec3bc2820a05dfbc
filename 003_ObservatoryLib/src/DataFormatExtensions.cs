/*
 * Classifies value types as numeric, date-time or other. Converts between DateTime and a double
 * that holds its tick count.
 */
using System;

namespace ObservatoryLib
{
    public static class DataFormatExtensions
    {
        private static readonly double _MinVal;
        private static readonly double _MaxVal;

        public static DataFormat GetFormat(Type t)
        {
            if (t == typeof(Real))
                return DataFormat.Numeric;
            else if (t == typeof(RealTime))
                return DataFormat.Datetime;
            else
                return DataFormat.Other;
        }
        public static double NumericValue(this DateTime time)
        {
            return time.Ticks;
        }
        public static DateTime TimeValue(this double value)
        {
            // Out-of-range values are clamped to the DateTime limits instead of reaching the
            // constructor, which rejects ticks outside that range. The cast truncates any
            // fractional tick.
            if (value <= _MinVal)
                return DateTime.MinValue;
            if (value >= _MaxVal)
                return DateTime.MaxValue;
            return new DateTime((long)(value));
        }
        /// <summary>
        /// Computes the tick bounds once, before TimeValue is first used.
        /// </summary>
        static DataFormatExtensions()
        {
            DateTime dt = DateTime.MinValue; _MinVal = dt.Ticks;
            dt = DateTime.MaxValue; _MaxVal = dt.Ticks; 
        }
    }
}
