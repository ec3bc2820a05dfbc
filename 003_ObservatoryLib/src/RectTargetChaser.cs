using System;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Moves a rectangle toward a target rectangle over the given duration; SplitFigure animates
    /// its pane layout with it.
    /// </summary>
    public class RectTargetChaser : TargetChaser<RectangleF>
    {
        public RectTargetChaser(RectangleF initial, TimeSpan duration)
            : base(initial)
        {
            Duration = duration;
        }

        protected override RectangleF MakeFractional(double frac)
        {
            if (frac <= 0) return StartedAt;
            if (frac >= 1) return Target;
            var f = (float)frac;
            return new RectangleF(
                StartedAt.X + (Target.X - StartedAt.X) * f,
                StartedAt.Y + (Target.Y - StartedAt.Y) * f,
                StartedAt.Width + (Target.Width - StartedAt.Width) * f,
                StartedAt.Height + (Target.Height - StartedAt.Height) * f);
        }
    }
}
