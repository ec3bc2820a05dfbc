using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Combines tweens into one that a TweenManager can queue.
    /// </summary>
    public static class TweenSequence
    {
        /// <summary>
        /// One tween that runs all the given tweens together, each on its own duration and curve.
        /// Each part raises its own OnStart and OnComplete; the combined tween raises OnComplete
        /// after the last part has completed.
        /// </summary>
        public static Tween Parallel(IEnumerable<Tween> tweens)
        {
            var parts = tweens.ToList();
            return new Tween("Parallel(" + string.Join(", ", parts) + ")", parts);
        }
    }
}
