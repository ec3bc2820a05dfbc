/*
 * Two rate reporters. RatePrinter derives event frequency from the times of the first and latest
 * events. StatsPrinter records values with their times and gathers count, min, max, sum, longest
 * gap and frequency. Both use ShouldPrint to limit output: it returns true on its first call, then
 * again each time PrintInterval has passed, and restarts its timer when it does. PrintStatus then
 * calls Clear, which returns the figures and starts over, and passes one formatted line to the
 * given action. Each class guards its state with its own lock object.
 */
using System.Diagnostics;
using System;
using ObservatoryLib;

namespace ObservatoryLib.Extensions
{
    public class RatePrinter
    {
        private Stopwatch _Timer;
        /// <summary>
        /// Times in seconds on _Timer of the first and latest Increment since the last Clear; null
        /// until an event arrives.
        /// </summary>
        private double? _Last, _First;
        private int _Num;

        private Stopwatch _Watch;

        private object _Baton = new object();

        public TimeSpan PrintInterval = TimeSpan.FromSeconds(1);

        public RatePrinter()
        {
            _Timer = Stopwatch.StartNew();
        }

        // Record one event and the time it happened.
        public void Increment()
        {
            lock (_Baton)
            {
                var t = _Timer.Elapsed.TotalSeconds;
                if (!_First.HasValue)
                    _First = t;
                _Last = t;
                ++_Num;
            }
        }

        // Return 0 if no ups ever
        public double Frequency()
        {
            lock (_Baton)
            {
                // A single event gives no interval, so fewer than two events also returns 0.
                if (_Num < 2)
                    return 0;
                // AverageInterval takes the same lock again, which Monitor allows on the owning
                // thread. If every event has the same time, the interval is 0 and the double
                // division gives positive infinity.
                return 1/AverageInterval();
            }
        }

        public double AverageInterval()
        {
            lock (_Baton)
            {
                if (_Num < 2)
                    return 0;
                // Events at 1.0, 1.5 and 2.0 s give (2.0 - 1.0) / 2 = 0.5 s, because three events
                // span two intervals; Frequency is then 2 Hz.
                return (_Last.Value - _First.Value)/(_Num - 1);
            }
        }

        public bool ShouldPrint()
        {
            lock (_Baton)
            {
                bool doPrint = false;
                // The first call always prints and starts the timer that spaces later prints.
                if (_Watch == null)
                {
                    doPrint = true;
                    _Watch = Stopwatch.StartNew();
                }
                else if (_Watch.Elapsed > PrintInterval)
                {
                    doPrint = true;
                    // The next interval is measured from this print.
                    _Watch.Restart();
                }
                return doPrint;
            }
        }

        // Return the frequency and reset stats.
        public double Clear()
        {
            var frequency = Frequency();
            lock (_Baton)
            {
                _Num = 0;
                _First = null;
                _Last = null;
            }
            return frequency;
        }

        public bool PrintStatus(string name, Action<string> w)
        {
            var okPrint = ShouldPrint();
            if (okPrint)
            {
                var f = Clear();
                // The count is cleared even when w is null. A frequency of 2 is written as "2.00
                // Hz".
                w?.Invoke(name + " frequency is: " + f.ToString("f2") + " Hz");
            }
            return okPrint;
        }
    }

    public class StatsPrinter
    {
        private Stopwatch _Clock;
        private Stopwatch _PrintTimer;
        private Stats _Stats = new Stats();

        public TimeSpan PrintInterval = TimeSpan.FromSeconds(1);

        private object _Baton = new object();

        public class Stats
        {
            public double Sum;
            public double N;
            /// <summary>
            /// Min starts at the largest double and Max at the most negative one, so the first
            /// value replaces both.
            /// </summary>
            public double Min = double.MaxValue;
            public double Max = double.MinValue;
            public double First;
            public double Last;
            /// <summary>
            /// The largest spacing between the times of consecutive records; it starts at 0.
            /// </summary>
            public double LongestGap;
            private object _Baton = new object();

            public void Record(double value, double t)
            {
                lock (_Baton)
                {
                    if (N == 0)
                    {
                        First = t;
                    }
                    else
                    {
                        // Times 1.0, 1.2 and 2.0 give gaps of 0.2 and 0.8, so LongestGap ends at
                        // 0.8.
                        var gap = t - Last;
                        if (gap > LongestGap)
                            LongestGap = gap;
                    }
                    ++N;
                    Last = t;
                    Sum += value;
                    if (value < Min)
                        Min = value;
                    if (value > Max)
                        Max = value;
                }
            }

            // Return 0 if no gaps ever
            public double Frequency()
            {
                lock (_Baton)
                {
                    if (N < 2)
                        return 0;
                    return 1 / AverageInterval();
                }
            }

            public double AverageInterval()
            {
                lock (_Baton)
                {
                    if (N < 2)
                        return 0;
                    // N is a double, so the division is floating point even when N - 1 is 1.
                    return (Last - First) / (N - 1);
                }
            }
        }

        public StatsPrinter()
        {
            _Clock = Stopwatch.StartNew();
        }

        // Track value and time of value
        public void Record(double value)
        {
            lock (_Baton)
            {
                // Seconds since this StatsPrinter was constructed.
                var t = _Clock.Elapsed.TotalSeconds;
                _Stats.Record(value, t);
            }
        }

        public bool ShouldPrint()
        {
            lock (_Baton)
            {
                bool doPrint = false;
                if (_PrintTimer == null)
                {
                    doPrint = true;
                    _PrintTimer = Stopwatch.StartNew();
                }
                else if (_PrintTimer.Elapsed > PrintInterval)
                {
                    doPrint = true;
                    _PrintTimer.Restart();
                }
                return doPrint;
            }
        }

        // Return the stats and start new ones.
        public Stats Clear()
        {
            lock (_Baton)
            {
                var stats = _Stats;
                // Record holds the same lock, so after the swap it writes to the new Stats and the
                // returned one stays unchanged.
                _Stats = new Stats();
                return stats;
            }
        }

        public bool PrintStatus(string name, Action<string> w)
        {
            // Each value is written with three decimals, right-aligned in eight characters after "
            // | ".
            var vtos = new Func<double, string>((v) => " | " + v.ToString("f3").PadLeft(8));
            var okPrint = ShouldPrint();
            if (okPrint)
            {
                var s = Clear();
                // Values 2 and 4 recorded 0.5 s apart give "    2 |    2.000 |    4.000 |    3.000
                // |    0.500 |    2.000 Hz". With no records N is 0, so Avg is NaN and Min and Max
                // show their starting extremes.
                var msg = "#|Min|Max|Avg|MaxDt|Fq " + s.N.ToString().PadLeft(5) + vtos(s.Min) + vtos(s.Max) + vtos(s.Sum / s.N) + vtos(s.LongestGap) + vtos(s.Frequency()) + " Hz";
                w?.Invoke(name + ": " + msg);
            }
            return okPrint;
        }
    }
}
