/*
 * A double wrapped as an IReal value, giving plain numeric comparison, interpolation and a nudge
 * that moves one value off another equal one. An implicit conversion lets a double be used
 * wherever a Real is expected.
 */
using System;
using System.Linq;

namespace ObservatoryLib
{
    public struct Real : IReal<Real>, IComparable<Real>
    {
        double _Value;
        public double Value { get { return _Value; } set { _Value = value; } }

        public Real(double value)
        {
            _Value = value;
        }

        public static implicit operator Real(double value)
        {
            return new Real(value);
        }

        public Real Min(Real other)
        {
            return new Real(Math.Min(_Value, other.Value));
        }
        public Real Max(Real other)
        {
            return new Real(Math.Max(_Value, other.Value));
        }

        /// <summary>
        /// Both static overloads need at least one value: an empty array throws
        /// IndexOutOfRangeException at vals[0].
        /// </summary>
        public static Real Min(params Real[] vals)
        {
            var min = vals[0];
            for (int i = 1; i < vals.Length; i++)
            {
                min = min.Min(vals[i]);
            }
            return min;
        }

        public static Real Max(params Real[] vals)
        {
            var mx = vals[0];
            for (int i = 1; i < vals.Length; i++)
            {
                mx = mx.Max(vals[i]);
            }
            return mx;
        }

        /// <summary>
        /// Linear interpolation without clamping: from 10 to 20, frac 0.3 gives 13 and frac 1.5
        /// gives 25.
        /// </summary>
        public Real FracToOther(Real other, double frac)
        {
            return new Real(_Value + (other.Value - _Value) * frac);
        }

        public bool ValueEquals(Real other)
        {
            return _Value == other.Value;
        }
        /// <summary>
        /// The step is a fixed 0.5 in either direction.
        /// </summary>
        public Real IncrementEpsilon(bool upDown)
        {
            if (upDown)
            {
                return new Real(_Value + .5);
            }
            else
            {
                return new Real(_Value - .5);
            }
        }
        public override string ToString()
        {
            return _Value.ToString();
        }
        /// <summary>
        /// Moves this value by 0.5 only when it exactly equals other; for example 3 against 3 with
        /// upDown true gives 3.5, otherwise this is returned unchanged.
        /// </summary>
        public Real Sanitize(bool upDown, Real other)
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
        /// Orders by Value; a NaN compares as equal to everything because neither test is true for
        /// it.
        /// </summary>
        public int CompareTo(Real other)
        {
            if (Value > other.Value) { return 1; }
            if (Value < other.Value) { return -1; }
            return 0;
        }

        public bool IsNasty()
        {
            return !ObsMath.IsOK(Value);
        }
    }
}
