/*
 * MainMenuHeader holds the main menu icon, which slides in from the left when the mouse moves near
 * the left edge and slides back out after a pause; MainMenu is the root expander holding the
 * top-level menus. The slide uses a TargetChaser running from 0 (hidden) to 1 (shown), advanced on
 * each Synchronize, and each step hands a factor to UpdateHidingState, which shifts the button
 * left by the hidden fraction of its width. Mouse moves restart a five-second one-shot timer whose
 * expiry starts the hide.
 */
using System;
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class MainMenuHeader : ScreenPlatform
    {
        public MainMenuHeader()
        {
            _FadeTimer = new ObsTimer();
            _FadeTimer.SetInterval(5000);
            Actions.MouseMoveOccurred += Actions_MouseMoveOccurred;
            // Starts far off to the left until the first factor update places it.
            PlaceChildLiteral(_Header, new Vector2d(-999, 0), AlignmentType.Low, AlignmentType.Low, 0);
            // One-shot, and restarted on each mouse move, so it fires five seconds after the last
            // movement.
            _FadeTimer.AutoReset = false;
            _FadeTimer.Start();
            _FadeTimer.Elapsed += _FadeTimer_Elapsed;
            _Chaser.Duration = TimeSpan.FromSeconds(0.25);
        }

        private void _FadeTimer_Elapsed()
        {
            DoAtSync(() =>
            {
                // Hides only when the mouse is over nothing on this platform.
                if (Actions.MouseTargetState.MouseState == MouseTarget.None)
                {
                    if (_Chaser.Target != 0)
                    {
                        _Chaser.SetTarget(0, UpdateHidingState, () => { });
                    }
                }
            });
        }

        private TargetChaser _Chaser = new TargetChaser(0);

        public override void Synchronize()
        {
            lock (_Baton)
            {
                base.Synchronize();
                if (!_Chaser.IsComplete())
                {
                    _Chaser.TryAdvanceTowardTarget();
                }
            }
        }

        private void Actions_MouseMoveOccurred(MouseEventArgs obj)
        {
            DoAtSync(() =>
            {
                _FadeTimer.Stop();
                _FadeTimer.Start();
                // Within 300 pixels of the left edge the button slides in, beyond it out; under
                // 100 pixels the slide finishes at once.
                var target = obj.X <= 300 ? 1 : 0;
                if (target != _Chaser.Target)
                {
                    _Chaser.SetTarget(target, UpdateHidingState, () => { });
                }
                if (obj.X < 100)
                {
                    _Chaser.CompleteImmediately(() => { });
                }
            });
        }

        private void UpdateHidingState(double factor)
        {
            DoAtSync(() =>
            {
                // Repeated factors are skipped to avoid redundant placement updates.
                if (factor == _LastVisibilityFactor)
                    return;
                // Example: width 32, factor 0.5 gives x=-16; factor 0 gives -32, fully hidden;
                // factor 1 gives 0.
                UpdatePlacement(_Header, Placement.Literal(new Vector2d((factor - 1) * _Header.ContentSize().X, 0), AlignmentType.Low, AlignmentType.Low));
                _LastVisibilityFactor = factor;
            });
        }

        private double _LastVisibilityFactor;

        private ITimer _FadeTimer;
        private ScreenButton _Header = MenuItemInfo.GetIconButton(ObsResourceType.MainMenu, _Size);
        private static Vector2d _Size = InteractionMenu.IconSize;
    }
    public class MainMenu: ExpanderButton
    {
        private List<ExpanderButton> _SubItems = new List<ExpanderButton>();
        public MainMenu() : base(ObsResourceType.MainMenu, "Main Menu", false)
        {
        }
        /// <summary>
        /// Add an item at the next level.
        /// </summary>
        public void AddItem(ExpanderButton item)
        {
            _SubItems.Add(item);
        }
        /// <summary>
        /// Children for this expander item.
        /// </summary>
        public override List<ExpanderButton> SubItems() => _SubItems;
        public override ScreenBase MakeControlBody() => null;
    }
}
