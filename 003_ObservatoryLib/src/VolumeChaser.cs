using System;

namespace ObservatoryLib
{
    /// <summary>
    /// Moves a data volume toward a target volume, centre and side lengths together, calling
    /// onUpdated with each step. VantageController3d animates the visible data volume with it.
    /// </summary>
    public class VolumeChaser : TargetChaser<RectangularSolid>
    {
        public VolumeChaser(RectangularSolid initial, Action<RectangularSolid> onUpdated)
            : base(initial)
        {
            _Update = onUpdated;
        }

        /// <summary>
        /// With goImmediately the volume jumps to target: onUpdated and then onComplete run before
        /// this returns. Otherwise the chase starts from the current volume, and onComplete runs
        /// on the advance that reaches the target.
        /// </summary>
        public void SetTarget(RectangularSolid target, bool goImmediately, Action onComplete = null)
        {
            if (goImmediately)
            {
                SetState(target);
                _Update(target);
                onComplete?.Invoke();
                return;
            }

            // TargetChaser counts a chase as running only while it holds a completion callback.
            SetTarget(target, _Update, onComplete ?? (() => { }));
        }

        protected override RectangularSolid MakeFractional(double frac)
        {
            if (frac <= 0) return StartedAt;
            if (frac >= 1) return Target;
            var center = StartedAt.Center + (Target.Center - StartedAt.Center) * frac;
            var sideLengths = StartedAt.SideLengths + (Target.SideLengths - StartedAt.SideLengths) * frac;
            return new RectangularSolid(center, sideLengths);
        }
    }
}
