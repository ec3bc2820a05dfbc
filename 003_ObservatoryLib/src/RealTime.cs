/*
 * A point in time held both as a DateTime and as a double, so arithmetic can work on the number
 * while ToString shows the date. The public constructor derives the number from the time with
 * NumericValue, FracToOther goes the other way with TimeValue, and the private constructor stores
 * both as given.
 */
using System;

namespace ObservatoryLib
{
    public struct RealTime : IReal<RealTime>, IComparable<RealTime>
    {

        DateTime _Time;
        double _Value;
        public DateTime Time { get { return _Time; } }
        public double Value
        {
            get
            {
                return _Value;
            }
            // Changes only the number; Time keeps its old DateTime.
            set
            {
                _Value = value;
            }
        }
        public RealTime(DateTime time)
        {

            _Time = time;

            _Value = time.NumericValue();
        }

        /// <summary>
        /// Stores an already computed value rather than recomputing it from the time, so an
        /// interpolated value is kept as it was calculated.
        /// </summary>
        private RealTime(double value, DateTime time)
        {
            _Value = value;
            _Time = time;
        }

        public static implicit operator RealTime(DateTime value)
        {
            return new RealTime(value);
        }

        /// <summary>
        /// Chooses by numeric value but rebuilds the winner from its DateTime, so the result's
        /// value is recomputed; on a tie Min returns other and Max returns this.
        /// </summary>
        public RealTime Min(RealTime other)
        {
            if (_Value < other._Value)
            {
                return new RealTime(_Time);
            }
            else
            {
                return new RealTime(other._Time);
            }
        }
        public RealTime Max(RealTime other)
        {
            if (_Value < other._Value)
            {
                return new RealTime(other._Time);
            }
            else
            {
                return new RealTime(_Time);
            }
        }
        public RealTime FracToOther(RealTime other, double frac)
        {
            var v = _Value + (other._Value - _Value) * frac;
            return new RealTime(v, DataFormatExtensions.TimeValue(v));
        }
        public bool ValueEquals(RealTime other)
        {
            return _Value == other._Value;
        }
        /// <summary>
        /// The step is one second; moving down from DateTime.MinValue returns it unchanged, since
        /// subtracting would throw ArgumentOutOfRangeException.
        /// </summary>
        public RealTime IncrementEpsilon(bool upDown)
        {
            if (upDown)
            {
                return new RealTime(Time + TimeSpan.FromSeconds(1));
            }
            else
            {
                if (Time == DateTime.MinValue)
                {
                    return Time;
                }
                return new RealTime(Time - TimeSpan.FromSeconds(1));
            }
        }

        public static RealTime FromValue(double value)
        {
            return new RealTime(DataFormatExtensions.TimeValue(value));
        }

        public override string ToString()
        {
            return _Time.ToString();
        }

        public RealTime Sanitize(bool upDown, RealTime other)
        {
            if (ValueEquals(other))
            {
                return IncrementEpsilon(upDown);
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Orders by DateTime ticks, whereas ValueEquals compares the numeric value.
        /// </summary>
        public int CompareTo(RealTime other)
        {
            if (_Time.Ticks > other._Time.Ticks) { return 1; }
            if (_Time.Ticks < other._Time.Ticks) { return -1; }
            return 0;
        }

        public bool IsNasty()
        {
            return (!ObsMath.IsOK(Value));
        }
    }
}
