/*
 * Slides one content child in from an edge of this platform when the pointer comes near that edge,
 * and slides it back out after the pointer has been idle away from it. Each mouse move restarts a
 * one-shot one-second timer and sets a TargetChaser toward 1 (shown) or 0 (hidden) by the
 * pointer's distance from the edge. Each Synchronize call advances the chaser, which reports the
 * current factor to UpdateHidingState; that method moves the content to the position GetPlacement
 * computes. When the timer elapses with nothing under the pointer, the target drops to 0.
 * SetLockOpen pins the factor at 1, and all state changes are queued through DoAtSync.
 */
using ObservatoryLib.Forms;
using System;


namespace ObservatoryLib
{
    public class AutoHideMenu : ScreenPlatform
    {
        /// <summary>
        /// Last factor applied to the content's placement, so repeated reports of the same factor
        /// skip re-placement.
        /// </summary>
        double _LastVisibilityFactor;
        /// <summary>
        /// Runs from 0, hidden, to 1, fully shown; it starts at 0 and takes 0.25 s per slide, as
        /// set in the constructor.
        /// </summary>
        TargetChaser _Chaser = new TargetChaser(0.0);
        ITimer _FadeTimer;
        /// <summary>
        /// Pointer distance from the edge, in mouse-coordinate units, beyond which the content
        /// hides.
        /// </summary>
        double _MinShowDistance = 300.0;
        /// <summary>
        /// Margin added to the content's extent when deciding whether to skip the slide animation.
        /// </summary>
        double _MinImmediateBuffer = 50.0;
        ScreenBase Content;
        ControlDirection _Direction;
        /// <summary>
        /// Fractional anchor on this platform's area from GetFrac, shared by every placement of the
        /// content.
        /// </summary>
        Vector2d _FracTarget;
        bool _LockOpen;

        public void SetLockOpen(bool lockOpen)
        {
            DoAtSync(() =>
            {
                _LockOpen = lockOpen;
                if (_LockOpen)
                {
                    // Completing at once shows the content without the 0.25 s slide; unlocking
                    // changes no target, so the next mouse move or timer decides.
                    _Chaser.SetTarget(1.0, UpdateHidingState, () => { });
                    _Chaser.CompleteImmediately(() => { });
                }
            });
        }

        public AutoHideMenu(ScreenBase content, ControlDirection direction, double fracTarget = 0.5)
        {
            Content = content;
            _Direction = direction;
            // Example: Right with 0.5 gives (1, 0.5), the middle of the right edge.
            _FracTarget = GetFrac(direction, fracTarget);
            _FadeTimer = new ObsTimer();
            _FadeTimer.SetInterval(1000);
            Actions.MouseMoveOccurred += Actions_MouseMoveOccurred;
            // Parks the content at x = -999 until UpdateHidingState gives it a placement from
            // GetPlacement.
            this.PlaceChildLiteral(Content, new Vector2d(-999, 0), AlignmentType.Low, AlignmentType.Low, 0, false);
            // One-shot, so it fires one second after the latest restart rather than every second.
            _FadeTimer.AutoReset = false;
            _FadeTimer.Start();
            _FadeTimer.Elapsed += _FadeTimer_Elapsed;
            _Chaser.Duration = TimeSpan.FromSeconds(0.25);
        }

        /// <summary>
        /// Picks the edge from the direction and puts the given fraction along that edge; Up gives
        /// (frac, 0), so a fraction of 0.25 sits a quarter of the way along the top.
        /// </summary>
        static Vector2d GetFrac(ControlDirection dir, double frac)
        {
            switch (dir)
            {
                case ControlDirection.Up:
                    return new Vector2d(frac, 0);
                case ControlDirection.Down:
                    return new Vector2d(frac, 1);
                case ControlDirection.Left:
                    return new Vector2d(0, frac);
                case ControlDirection.Right:
                    return new Vector2d(1, frac);
                default:
                    throw new Exception("impossible ahm.GetFrac dir = " + dir);
            }
        }

        void _FadeTimer_Elapsed()
        {
            DoAtSync(() =>
            {
                // Hides only when the pointer is over no target and a hide is not already under
                // way; while locked open, UpdateHidingState still holds the factor at 1.
                if (Actions.MouseTargetState.MouseState == MouseTarget.None &&
                _Chaser.Target != 0)
                {
                    _Chaser.SetTarget(0, UpdateHidingState, () => { });
                }
            });
        }

        public override void Synchronize()
        {
            // Holding _Baton keeps the chaser step in the same critical section as the base
            // synchronization.
            lock (_Baton)
            {
                base.Synchronize();
                if (!_Chaser.IsComplete())
                {
                    _Chaser.TryAdvanceTowardTarget();
                }
            }
        }

        void Actions_MouseMoveOccurred(MouseEventArgs obj)
        {
            DoAtSync(() =>
            {
                // Stop then Start restarts the idle countdown on every move.
                _FadeTimer.Stop();
                _FadeTimer.Start();
                // Example, direction Up: a pointer at y = 350 is 350 away, more than 300, so the
                // target is 0; at y = 120 it is 1.
                var target = GetDistance(obj.X, obj.Y) > _MinShowDistance ? 0 : 1;
                if (_LockOpen)
                {
                    target = 1;
                }
                // Setting the target only when it changes avoids restarting a slide already
                // heading the same way.
                if (target != _Chaser.Target)
                {
                    _Chaser.SetTarget(target, UpdateHidingState, ()=>{ });
                }
                // Example: content 200 wide gives a threshold of 250, so any X below 250 jumps
                // straight to the target.
                if (obj.X < (MinImmediateDist() + _MinImmediateBuffer))
                {
                    _Chaser.CompleteImmediately(() => { });
                }
            });
        }

        /// <summary>
        /// Extent of the content along the axis it slides on: height for Up and Down, width for
        /// Left and Right.
        /// </summary>
        double MinImmediateDist()
        {
            var s = Content.ContentSize();
            switch (_Direction)
            {
                case ControlDirection.Up:
                    return s.Y;
                case ControlDirection.Down:
                    return s.Y;
                case ControlDirection.Left:
                    return s.X;
                case ControlDirection.Right:
                    return s.X;
                default:
                    throw new Exception("impossible mid " + _Direction);
            }
        }

        /// <summary>
        /// Distance from the pointer to the edge the content comes from; far edges use _MinSize.
        /// Example: Down with a height of 600 and my = 450 gives 150.
        /// </summary>
        double GetDistance(double mx, double my)
        {
            var sz = _MinSize;
            switch (_Direction)
            {
                case ControlDirection.Up:
                    return my;
                case ControlDirection.Down:
                    return sz.Y - my;
                case ControlDirection.Left:
                    return mx;
                case ControlDirection.Right:
                    return sz.X - mx;
                default:
                    throw new Exception("impossible gd " + _Direction);
            }
        }

        void UpdateHidingState(double factor)
        {
            DoAtSync(() =>
            {
                if (_LockOpen)
                {
                    factor = 1.0;
                }
                // Exact comparison is enough, because the factor is repeated unchanged once the
                // chaser settles or while locked.
                if (factor == _LastVisibilityFactor)
                {
                    return;
                }
                // The new placement replaces the content's previous one; the factor is recorded
                // after placement.
                UpdatePlacement(Content, GetPlacement(factor));
                _LastVisibilityFactor = factor;
            });
        }

        /// <summary>
        /// Offsets the content outward by its own extent times (1 - factor). Example: Left, width
        /// 200, factor 0.25 gives (-1, 0) × 200 × 0.75 = (-150, 0); factor 1 gives no offset and
        /// factor 0 a full width off the edge.
        /// </summary>
        Placement GetPlacement(double factor)
        {
            var ofs = new Vector2d(0, 0);
            // Width is the default for Left and Right; Up and Down overwrite it with the height.
            var size = Content.ContentSize().X;
            var h = AlignmentType.Center;
            var v = AlignmentType.Center;
            switch (_Direction)
            {
                case ControlDirection.Up:
                    ofs = new Vector2d(0, -1);
                    size = Content.ContentSize().Y;
                    v = AlignmentType.Low;
                    break;
                case ControlDirection.Down:
                    size = Content.ContentSize().Y;
                    v = AlignmentType.High;
                    ofs = new Vector2d(0, 1);
                    break;
                case ControlDirection.Left:
                    ofs = new Vector2d(-1, 0);
                    h = AlignmentType.Low;
                    break;
                case ControlDirection.Right:
                    ofs = new Vector2d(1, 0);
                    h = AlignmentType.High;
                    break;
            }

            // The alignment set above aligns the content's edge with the anchor, so this offset
            // alone sets how far it is pushed out of view.
            var d = ofs * size * (1.0 - factor);

            return new Placement(_FracTarget, new Vector2d(0, 0),  d, h, v);
        }
    }
}
