/*
 * Two interchangeable IStopwatch timers: one adds up differences of UTC wall-clock readings, the
 * other forwards every call to System.Diagnostics.Stopwatch.
 */
using System.Diagnostics;
using System;

namespace ObservatoryLib.Diagnostics
{
    public class TimeSpanStopWatch : IStopwatch
    {
        /// <summary>
        /// Total of all finished runs since the last Reset; the current run is added only on Stop
        /// or when ElapsedMs is read.
        /// </summary>
        private double _ElapsedMs;
        private bool _IsRunning;
        private DateTime _RunningSince;

        public void Reset()
        {
            _IsRunning = false;
            _ElapsedMs = 0;
            _RunningSince = DateTime.UtcNow;
        }

        public void Restart()
        {
            Reset();
            // Reset has just set _RunningSince to now, so the new run is timed from this call.
            _IsRunning = true;
        }

        public void Start()
        {
            if (_IsRunning)
                return;
            _IsRunning = true;
            _RunningSince = DateTime.UtcNow;
        }

        public void Stop()
        {
            if (!_IsRunning)
                return;
            _IsRunning = false;
            // Adds the run that just ended to the total, so runs of 100 ms and 50 ms separated by
            // a Stop give 150 ms.
            _ElapsedMs += (DateTime.UtcNow - _RunningSince).TotalMilliseconds;
        }

        public long ElapsedMs
        {
            get
            {
                var ms = _ElapsedMs;
                if (_IsRunning)
                    ms += (DateTime.UtcNow - _RunningSince).TotalMilliseconds;
                // The value is cut off, not rounded: 2.9 ms reads as 2.
                return (long)ms;
            }
        }

        public bool IsRunning => _IsRunning;
    }

    public class WinStopWatch: IStopwatch
    {
        private Stopwatch _W;

        public WinStopWatch()
        {
            _W = new Stopwatch();
        }

        public void Reset() => _W.Reset();

        public void Restart() => _W.Restart();

        public void Start() => _W.Start();

        public void Stop() => _W.Stop();

        public long ElapsedMs => _W.ElapsedMilliseconds;

        public bool IsRunning => _W.IsRunning;
    }
}
