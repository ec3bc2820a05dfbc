using System;

namespace ObservatoryLib
{
    /// <summary>
    /// Maps one axis in two linear steps, guarded by the sync baton:
    /// data (A) to scaled (B), the values buffered for the GPU as floats, and scaled to GL (C),
    /// C = B * Factor + Offset, the factor and offset the renderer applies every frame.
    /// The shown data range [MinA, MaxA] maps onto the GL range, which starts as 0..1.
    /// Zooming and panning change only B to C, so buffered data stays valid. A to B is re-based
    /// ("reset") on the shown range, which then spans 0..1 in B, only by Reset or when the shown
    /// range has become so narrow for its distance from zero in B that floats lose precision.
    /// ConversionAToBUpdated is raised when A to B changes, ConversionBToCUpdated when the factor
    /// or offset changes.
    /// </summary>
    public class TwoStepLinearConverter
    {
        /// <summary>
        /// A to B is re-based when the shown range's largest magnitude in B is more than this many
        /// times its width; a float then resolves about 1/100000 of the shown width.
        /// </summary>
        private const double MaxMagnitudeToWidth = 100;

        private struct State
        {
            // A to B: B = (A - OriginA) * ScaleAB
            public double OriginA;
            public double ScaleAB;

            public double MinA;
            public double MaxA;
            public double MinC;
            public double MaxC;

            // B to C: C = B * Factor + Offset
            public double Factor;
            public double Offset;

            public double AToB(double a) => (a - OriginA) * ScaleAB;

            public ConversionRange1D Ranges()
                => new ConversionRange1D(MinA, MaxA, AToB(MinA), AToB(MaxA), MinC, MaxC);
        }

        private readonly object _SyncBaton;
        private State _State;

        public event Action ConversionAToBUpdated;
        public event Action ConversionBToCUpdated;

        /// <summary>
        /// Shows min..max on the GL range 0..1, with A to B based on that range.
        /// </summary>
        public TwoStepLinearConverter(object syncBaton, double min, double max)
        {
            _SyncBaton = syncBaton;
            // Identity until the first valid range arrives.
            _State = new State { OriginA = 0, ScaleAB = 1, MinA = 0, MaxA = 1, MinC = 0, MaxC = 1, Factor = 1, Offset = 0 };
            Reset(min, max);
        }

        /// <summary>
        /// The shown data range.
        /// </summary>
        public double MinA
        {
            get
            {
                lock (_SyncBaton)
                {
                    return _State.MinA;
                }
            }
        }

        public double MaxA
        {
            get
            {
                lock (_SyncBaton)
                {
                    return _State.MaxA;
                }
            }
        }

        /// <summary>
        /// The shown data range in scaled coordinates.
        /// </summary>
        public double MinB
        {
            get
            {
                lock (_SyncBaton)
                {
                    return _State.AToB(_State.MinA);
                }
            }
        }

        public double MaxB
        {
            get
            {
                lock (_SyncBaton)
                {
                    return _State.AToB(_State.MaxA);
                }
            }
        }

        public double AToB(double a)
        {
            lock (_SyncBaton)
            {
                return _State.AToB(a);
            }
        }

        public double AToC(double a)
        {
            lock (_SyncBaton)
            {
                return _State.AToB(a) * _State.Factor + _State.Offset;
            }
        }

        public double CToA(double c)
        {
            lock (_SyncBaton)
            {
                var b = (c - _State.Offset) / _State.Factor;
                return b / _State.ScaleAB + _State.OriginA;
            }
        }

        public ConversionRange1D CurrentRanges()
        {
            lock (_SyncBaton)
            {
                return _State.Ranges();
            }
        }

        /// <summary>
        /// The B to C step as the renderer applies it.
        /// </summary>
        public ConversionParameters1D GetParametersBToC()
        {
            lock (_SyncBaton)
            {
                return new ConversionParameters1D(_State.Factor, _State.Offset);
            }
        }

        /// <summary>
        /// Shows min..max on the current GL range and re-bases A to B on it. Returns the ranges
        /// after the change.
        /// </summary>
        public ConversionRange1D Reset(double min, double max)
        {
            Change(min, max, null, null, true);
            return CurrentRanges();
        }

        /// <summary>
        /// Shows dataMin..dataMax on glMin..glMax. Returns true when A to B was reset, so values
        /// buffered in scaled coordinates are stale.
        /// </summary>
        public bool MapToRange(double dataMin, double dataMax, double glMin, double glMax)
        {
            return Change(dataMin, dataMax, glMin, glMax, false);
        }

        /// <summary>
        /// Shows min..max on the current GL range. Returns true when A to B was reset, so values
        /// buffered in scaled coordinates are stale.
        /// </summary>
        public bool UpdateDataRange(double min, double max)
        {
            return Change(min, max, null, null, false);
        }

        /// <summary>
        /// The ranges UpdateDataRange(min, max) would give, without changing anything; willReset
        /// tells whether it would reset A to B.
        /// </summary>
        public ConversionRange1D PeekAtRange(double min, double max, out bool willReset)
        {
            lock (_SyncBaton)
            {
                var next = Plan(_State, min, max, _State.MinC, _State.MaxC, false, out willReset);
                return next.Ranges();
            }
        }

        /// <summary>
        /// Applies a new shown range. A data or GL range that is empty or not finite cannot be
        /// mapped and leaves the conversion unchanged.
        /// </summary>
        private bool Change(double minA, double maxA, double? minC, double? maxC, bool forceReset)
        {
            bool aToBChanged;
            bool bToCChanged;
            lock (_SyncBaton)
            {
                var old = _State;
                var next = Plan(old, minA, maxA, minC ?? old.MinC, maxC ?? old.MaxC, forceReset, out _);
                _State = next;
                aToBChanged = next.OriginA != old.OriginA || next.ScaleAB != old.ScaleAB;
                bToCChanged = next.Factor != old.Factor || next.Offset != old.Offset;
            }

            if (aToBChanged) ConversionAToBUpdated?.Invoke();
            if (bToCChanged) ConversionBToCUpdated?.Invoke();
            return aToBChanged;
        }

        private static State Plan(State current, double minA, double maxA, double minC, double maxC, bool forceReset, out bool reset)
        {
            reset = false;
            if (!IsUsable(minA, maxA) || !IsUsable(minC, maxC))
                return current;

            var next = current;
            next.MinA = minA;
            next.MaxA = maxA;
            next.MinC = minC;
            next.MaxC = maxC;

            double b0 = next.AToB(minA);
            double b1 = next.AToB(maxA);
            reset = forceReset
                || !IsUsable(b0, b1)
                || Math.Max(Math.Abs(b0), Math.Abs(b1)) > MaxMagnitudeToWidth * Math.Abs(b1 - b0);
            if (reset)
            {
                next.OriginA = minA;
                next.ScaleAB = 1 / (maxA - minA);
                b0 = next.AToB(minA);
                b1 = next.AToB(maxA);
            }

            next.Factor = (maxC - minC) / (b1 - b0);
            next.Offset = minC - b0 * next.Factor;
            return next;
        }

        private static bool IsUsable(double min, double max)
        {
            return ObsMath.IsOK(min) && ObsMath.IsOK(max) && min != max;
        }
    }
}
