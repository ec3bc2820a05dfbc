using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Animates one value from start to destination along a TweenType curve, handing each new
    /// value to the update callback. A TweenManager drives it from its owner's Synchronize by
    /// wall-clock time: OnStart is raised when it begins; once its duration has passed the update
    /// gets exactly the destination, then the completion callback given to the constructor runs,
    /// then OnComplete is raised, each once.
    /// </summary>
    public class Tween
    {
        /// <summary>
        /// Used when no duration is given; the same as TargetChaser's default duration.
        /// </summary>
        private static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(0.8);

        private readonly string _Name;
        private readonly double _Start;
        private readonly double _Destination;
        private readonly Action<double> _Update;
        private readonly Func<double, double> _Curve;
        private readonly Action _CompletionCallback;

        /// <summary>
        /// Set for a tween made by TweenSequence.Parallel: the tweens it runs together. Such a
        /// tween has no value of its own.
        /// </summary>
        private readonly List<Tween> _Parts;

        private bool _Started;
        private bool _Reached;
        private bool _HasCompleted;

        public event Action OnStart;
        public event Action OnComplete;

        internal TimeSpan Duration { get; }

        public Tween(double start, double destination, Action<double> update, TweenType type, string name)
            : this(start, destination, update, type, name, null, DefaultDuration)
        {
        }

        public Tween(double start, double destination, Action<double> update, TweenType type, string name, Action onComplete, TimeSpan duration)
        {
            _Start = start;
            _Destination = destination;
            _Update = update;
            _Curve = TweenFunctions.ForType(type);
            _Name = name;
            _CompletionCallback = onComplete;
            Duration = duration;
        }

        /// <summary>
        /// A tween that runs all the parts at once; it lasts as long as the longest of them.
        /// </summary>
        internal Tween(string name, List<Tween> parts)
        {
            _Name = name;
            _Parts = parts;
            Duration = parts.Count == 0 ? TimeSpan.Zero : parts.Max(i => i.Duration);
        }

        /// <summary>
        /// Raises OnStart (then the parts' OnStart), the first time only.
        /// </summary>
        internal void Begin()
        {
            if (_Started) return;
            _Started = true;
            OnStart?.Invoke();
            if (_Parts != null)
            {
                foreach (var p in _Parts)
                    p.Begin();
            }
        }

        /// <summary>
        /// Applies the value for the time elapsed since the tween began. Returns true once the
        /// destination has been applied. A part of a parallel tween completes as soon as it
        /// reaches its destination; the tween itself is completed by its manager.
        /// </summary>
        internal bool Step(TimeSpan elapsed)
        {
            if (_Reached) return true;

            if (_Parts != null)
            {
                bool all = true;
                foreach (var p in _Parts)
                {
                    if (p._Reached) continue;
                    if (p.Step(elapsed))
                        p.Complete();
                    else
                        all = false;
                }
                _Reached = all;
                return all;
            }

            double frac = Duration <= TimeSpan.Zero ? 1 : elapsed.TotalMilliseconds / Duration.TotalMilliseconds;
            // The last step gives the destination itself, so no rounding of the curve is left.
            bool reached = frac >= 1;
            double value = reached
                ? _Destination
                : _Start + (_Destination - _Start) * _Curve(frac.Clamp(0, 1));
            _Update?.Invoke(value);
            _Reached = reached;
            return reached;
        }

        /// <summary>
        /// Runs the completion callback and then OnComplete, the first time only.
        /// </summary>
        internal void Complete()
        {
            if (_HasCompleted) return;
            _HasCompleted = true;
            _CompletionCallback?.Invoke();
            OnComplete?.Invoke();
        }

        public override string ToString()
        {
            return "Tween " + _Name;
        }
    }
}
