using ObservatoryLib.Forms;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObservatoryLib
{
    /// <summary>
    /// Fly mode of a 3-D plot: while it is on, the camera turns steadily about its up axis. The
    /// owner calls DoUpdate once per finished frame; each call turns the camera by the rate times
    /// the wall-clock time since the call before, so the speed does not depend on the frame rate,
    /// and asks for the next frame, which keeps the turning going. The key A (alone) switches it
    /// on and off.
    /// </summary>
    public class FlyModeController : IBackgroundInputRecipient
    {
        /// <summary>
        /// Turning speed: 20 degrees a second, a full turn in 18 seconds.
        /// </summary>
        private const double RadiansPerSecond = Math.PI / 9;

        /// <summary>
        /// A frame that comes late (a busy machine, a hidden window) turns the camera by at most
        /// this many seconds' worth, so the view does not jump.
        /// </summary>
        private const double MaxStepSeconds = 0.25;

        private readonly Action _ForceRedraw;
        private readonly Action<double> _RotateAboutUp;
        private readonly object _Baton = new object();
        private readonly Stopwatch _SinceLastStep = new Stopwatch();
        private bool _IsOn;

        public FlyModeController(Action forceRedraw, Action<double> rotateAboutUp)
        {
            _ForceRedraw = forceRedraw;
            _RotateAboutUp = rotateAboutUp;
        }

        /// <summary>
        /// Advances the rotation by the time passed since the last step (or since fly mode was
        /// switched on). Does nothing while fly mode is off. Frames may complete on several
        /// threads; each stretch of time is turned once.
        /// </summary>
        public void DoUpdate()
        {
            double seconds;
            lock (_Baton)
            {
                if (!_IsOn) return;
                seconds = Math.Min(_SinceLastStep.Elapsed.TotalSeconds, MaxStepSeconds);
                _SinceLastStep.Restart();
            }
            _RotateAboutUp(RadiansPerSecond * seconds);
            _ForceRedraw();
        }

        private void Toggle()
        {
            lock (_Baton)
            {
                _IsOn = !_IsOn;
                if (_IsOn) _SinceLastStep.Restart();
                else _SinceLastStep.Stop();
            }
            // A frame has to finish for DoUpdate to run, so switching on asks for one.
            _ForceRedraw();
        }

        public List<UserActionBase> BackgroundInteractions()
        {
            return new List<UserActionBase>
            {
                new UserAction(new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.A)),
                    "Turn the camera continuously about its up axis (fly mode)",
                    Toggle, InputEventType.KeyDown, MenuItemInfo.Hidden(true), () => _IsOn ? "On" : "Off")
            };
        }
    }
}
