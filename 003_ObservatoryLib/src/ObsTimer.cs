/*
 * Wraps a System.Timers.Timer behind ITimer, forwarding its Elapsed event as a parameterless
 * Action and remembering the last interval set.
 */
using System;
using System.Timers;

namespace ObservatoryLib
{
    public class ObsTimer : ITimer
    {
        private readonly Timer _Timer;
        public double Interval { get; private set; }
        public event Action Elapsed;

        public ObsTimer()
        {
            _Timer = new Timer();
            // No synchronizing object is set, so subscribers run on the thread-pool thread that
            // raises Elapsed.
            _Timer.Elapsed += (_, __) => {
                if (Elapsed != null)
                    Elapsed();
            };

        }

        public void SetInterval(double ms)
        {
            _Timer.Interval = ms;
            Interval = ms;
        }

        public bool AutoReset
        {
            get => _Timer.AutoReset;
            set => _Timer.AutoReset = value;
        }

        public void Start()
        {
            _Timer.Start();
        }

        public void Stop()
        {
            _Timer.Stop();
        }

        public void Dispose()
        {
            _Timer.Dispose();
        }
    }
}
