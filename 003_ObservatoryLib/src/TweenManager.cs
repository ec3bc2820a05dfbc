using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObservatoryLib
{
    /// <summary>
    /// A queue of tweens, advanced by wall-clock time each time the owner calls Synchronize from
    /// its own Synchronize. The queue is guarded by the sync baton; the tweens' callbacks run on
    /// the calling thread outside that lock. A tween is taken off the queue before its completion
    /// callbacks run, so IsActive already reports the rest of the queue then.
    /// </summary>
    public class TweenManager
    {
        private class Running
        {
            public Tween Tween;
            public TimeSpan StartedAt;
        }

        private readonly object _SyncBaton;

        /// <summary>
        /// True: a tween starts at the first Synchronize after it was enqueued and runs alongside
        /// the others. False: tweens run one after another, in the order they were enqueued.
        /// </summary>
        private readonly bool _StartImmediately;

        private readonly Stopwatch _Clock = Stopwatch.StartNew();
        private readonly Queue<Tween> _Waiting = new Queue<Tween>();
        private readonly List<Running> _Running = new List<Running>();

        public TweenManager(object syncBaton, bool startImmediately)
        {
            _SyncBaton = syncBaton;
            _StartImmediately = startImmediately;
        }

        /// <summary>
        /// True while a tween is running or waiting to run.
        /// </summary>
        public bool IsActive
        {
            get
            {
                lock (_SyncBaton)
                {
                    return _Running.Count > 0 || _Waiting.Count > 0;
                }
            }
        }

        public void Enqueue(Tween t)
        {
            lock (_SyncBaton)
            {
                _Waiting.Enqueue(t);
            }
        }

        /// <summary>
        /// Starts the tweens whose turn has come and moves every running tween to the value for
        /// the time since it started. When one-after-another tweens finish, the next starts in the
        /// same call.
        /// </summary>
        public void Synchronize()
        {
            while (true)
            {
                var starting = new List<Tween>();
                List<Running> running;
                lock (_SyncBaton)
                {
                    while (_Waiting.Count > 0 && (_StartImmediately || (_Running.Count == 0 && starting.Count == 0)))
                    {
                        var t = _Waiting.Dequeue();
                        starting.Add(t);
                        _Running.Add(new Running { Tween = t, StartedAt = _Clock.Elapsed });
                    }
                    running = new List<Running>(_Running);
                }

                foreach (var t in starting)
                    t.Begin();

                var finished = new List<Tween>();
                foreach (var r in running)
                {
                    if (r.Tween.Step(_Clock.Elapsed - r.StartedAt))
                    {
                        lock (_SyncBaton)
                        {
                            _Running.Remove(r);
                        }
                        finished.Add(r.Tween);
                    }
                }

                foreach (var t in finished)
                    t.Complete();

                lock (_SyncBaton)
                {
                    if (finished.Count == 0 || _StartImmediately || _Running.Count > 0 || _Waiting.Count == 0)
                        return;
                }
            }
        }
    }
}
