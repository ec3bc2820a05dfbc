/*
 * Animates a value from StartedAt toward Target over Duration. SetTarget records the endpoints and
 * callbacks and restarts the timer. Each TryAdvanceTowardTarget call eases the elapsed fraction,
 * asks the subclass for the in-between value and passes it to the update callback. At the end it
 * snaps to Target and runs the completion callback. A completion callback replaced by a newer
 * target is not dropped but queued and run on the next advance. The double and double-array
 * subclasses supply linear interpolation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObservatoryLib
{
    public abstract class TargetChaser<T>
    {
        /// <summary>
        /// When true, exceptions from an advance are only logged, not rethrown.
        /// </summary>
        public bool HideExceptions = false;
        public T Target { get; protected set; }
        public T StartedAt { get; protected set; }
        public T Current { get; protected set; }
        protected Action<T> _Update;
        protected Action _OnComplete;
        protected object _Baton = new object();
        public TimeSpan Duration = TimeSpan.FromSeconds(0.8);
        bool _ForceCompletion = false;
        Stopwatch _Timer = new Stopwatch();
        Func<double, double> _TransferFunction = (double v) => { return TweenFunctions.LogisticSecondHalf(v); };
        protected Queue<Action> _Superseded = new Queue<Action>();

        protected IObsLogger _Logger = new ObsLogger();

        public TargetChaser(T initial)
        {
            SetState(initial);
        }

        public void SetState(T state)
        {
            lock(_Baton)
            {
                StartedAt = state;
                Target = state;
                Current = state;
            }
        }

        public void SetTarget(T target, Action<T> update, Action onComplete)
        {
            SetTarget(Current, target, update, onComplete);
        }

        /// <summary>
        /// Starts from the given current value, so when the overload above passes Current, a
        /// retarget mid-animation continues from where it is.
        /// </summary>
        public void SetTarget(T current, T target, Action<T> update, Action onComplete)
        {
            lock(_Baton)
            {
                Target = target;
                StartedAt = current;
                Current = current;
                _Update = update;
                if (_OnComplete != null)
                    _Superseded.Enqueue(_OnComplete);
                _OnComplete = onComplete;
                _Timer.Restart();
            }
        }

        /// <summary>
        /// Completion is tracked only through callbacks: a target set with a null onComplete
        /// reports complete at once.
        /// </summary>
        public bool IsComplete()
        {
            lock(_Baton)
            {
                return !_ForceCompletion && _Superseded.Count == 0 && _OnComplete == null;
            }
        }

        /// <summary>
        /// The next advance jumps to 1 regardless of the timer, and any earlier callback is queued
        /// as superseded.
        /// </summary>
        public void CompleteImmediately(Action onComplete)
        {
            lock(_Baton)
            {
                _ForceCompletion = true;
                if (_OnComplete != null)
                    _Superseded.Enqueue(_OnComplete);
                _OnComplete = onComplete;
            }
        }

        public void TryAdvanceTowardTarget()
        {
            try
            {
                AdvanceTowardTarget();
            } catch (Exception e)
            {
                _Logger.Error("CHASER EXCEPTION: " + e.Message + "\n" + e.StackTrace);
                if (!HideExceptions)
                    throw e;
            }
        }
        /// <summary>
        /// Requires a prior SetTarget, since the update callback is invoked without a null check.
        /// Example: 400 ms elapsed of 800 gives a raw 0.5, which is passed through the easing and
        /// clamped. Once elapsed time reaches Duration, pct is exactly 1 and Complete runs. A zero
        /// Duration gives Infinity or NaN, both of which fail the less-than-1 test, so it completes
        /// on the first advance.
        /// </summary>
        void AdvanceTowardTarget()
        {
            double pct;
            lock (_Baton)
            {
                if (_ForceCompletion)
                    pct = 1;
                else
                {
                    double pctRaw = _Timer.Elapsed.TotalMilliseconds / Duration.TotalMilliseconds;
                    pct = pctRaw < 1 ? _TransferFunction(pctRaw) : 1;
                    pct = pct.Clamp(0, 1);
                }
                Current = MakeFractional(pct);
            }
            _Update(Current);
            Action supersededAction;
            // Superseded callbacks run after the update and before completion; each is dequeued
            // under the lock but run outside it.
            while (true)
            {
                lock (_Baton)
                {
                    if (_Superseded.Count > 0)
                        supersededAction = _Superseded.Dequeue();
                    else
                        break;
                }
                supersededAction();
            }
            if(pct == 1)
            {
                Complete();
            }
        }

        /// <summary>
        /// Snaps to Target so rounding from easing leaves no residue. onComplete is cleared before
        /// it runs.
        /// </summary>
        void Complete()
        {
            _ForceCompletion = false;
            Current = Target;
            StartedAt = Target;
            if(_OnComplete != null)
            {
                var onComplete = _OnComplete;
                _OnComplete = null;
                onComplete();
            }
        }
        protected abstract T MakeFractional(double frac);
    }

    public class TargetChaser : TargetChaser<double>
    {
        public TargetChaser(double initial) : base(initial)
        { }

        /// <summary>
        /// Linear: from 2 toward 10 at frac 0.25 gives 2 + 8 * 0.25 = 4.
        /// </summary>
        protected override double MakeFractional(double frac)
        {
            return StartedAt + (Target - StartedAt) * frac;
        }
    }

    /// <summary>
    /// For interpolating between two sets;
    /// </summary>
    public class TargetChaserSet : TargetChaser<double[]>
    {
        public TargetChaserSet(double[] initial) : base(initial)
        { }

        protected override double[] MakeFractional(double frac)
        {
            return MakeFractional(StartedAt, Target, frac);
        }

        /// <summary>
        /// At the ends this returns the input arrays themselves: start at frac 0 or below, target
        /// at 1 or above, and target when start is null. In between it returns a new array; for
        /// example, [0,10] to [10,20] at 0.5 gives [5,15]. target must be at least as long as
        /// startedAt.
        /// </summary>
        public static double[] MakeFractional(double[] startedAt, double[] target, double frac)
        {
            if (startedAt == null) return target;
            if (frac <= 0) return startedAt;
            if (frac >= 1) return target;
            var ret = new double[startedAt.Length];
            for (int i = 0; i < startedAt.Length; i++)
                ret[i] = startedAt[i] + (target[i] - startedAt[i]) * frac; 
            return ret; 
        }
    }
}
