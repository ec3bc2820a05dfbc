using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// The keys and mouse buttons held right now, over every registered window. The backend
    /// registers each GL control and game window with RegisterForm; their key and button events
    /// keep the state. Modifier keys are kept under one name each (see HoldingState), so
    /// IsKeyDown(Keys.LControlKey) and IsKeyDown(Keys.Control) both ask whether a Ctrl key is held.
    /// </summary>
    public static class Inputs
    {
        private static readonly object _Baton = new object();
        /// <summary>
        /// In the order they went down.
        /// </summary>
        private static readonly List<Keys> _KeysDown = new List<Keys>();
        private static bool _LeftDown;
        private static bool _RightDown;
        /// <summary>
        /// While an input event is handled (HandleAsOf): the state when it arrived.
        /// </summary>
        [System.ThreadStatic]
        private static HoldingState _AsOf;

        /// <summary>
        /// A copy of the state now; later key and button events do not change it. While an input
        /// event is handled, the state when that event arrived.
        /// </summary>
        public static HoldingState CurrentHoldingState()
        {
            var asOf = _AsOf;
            if (asOf != null)
                return new HoldingState(asOf.leftMouseButton, asOf.RightMouseButton, asOf.holdingKeys.ToList(), false);
            lock (_Baton)
            {
                return new HoldingState(_LeftDown, _RightDown, _KeysDown.ToList(), false);
            }
        }

        public static bool IsKeyDown(Keys key)
        {
            var asOf = _AsOf;
            if (asOf != null)
                return asOf.holdingKeys.Contains(HoldingState.Normalize(key));
            lock (_Baton)
            {
                return _KeysDown.Contains(HoldingState.Normalize(key));
            }
        }

        /// <summary>
        /// Handles an input event, queued to the next sync, as of the state taken when it arrived
        /// (CurrentHoldingState then): by the time it is handled a quick click or tap is over.
        /// </summary>
        internal static void HandleAsOf(HoldingState state, System.Action handle)
        {
            var outer = _AsOf;
            _AsOf = state;
            try
            {
                handle();
            }
            finally
            {
                _AsOf = outer;
            }
        }

        /// <summary>
        /// Forgets every held key, for when key releases cannot arrive (a dialog took the focus).
        /// </summary>
        public static void ClearKeysDown()
        {
            lock (_Baton)
            {
                _KeysDown.Clear();
            }
        }

        /// <summary>
        /// Follows the control's key and mouse button events from now on.
        /// </summary>
        public static void RegisterForm(IObsControl control)
        {
            control.KeyDown += k => KeyChanged(k.KeyCode, true);
            control.KeyUp += k => KeyChanged(k.KeyCode, false);
            control.MouseDown += m => ButtonChanged(m.Button, true);
            control.MouseUp += m => ButtonChanged(m.Button, false);
        }

        private static void KeyChanged(Keys key, bool isDown)
        {
            key = HoldingState.Normalize(key);
            lock (_Baton)
            {
                // Auto-repeat sends key down again while held; the key stays listed once, in
                // its first place.
                if (!isDown) _KeysDown.Remove(key);
                else if (!_KeysDown.Contains(key)) _KeysDown.Add(key);
            }
        }

        /// <summary>
        /// A release that names no button (a chord the platform reports as None) releases both.
        /// </summary>
        private static void ButtonChanged(MouseButtons button, bool isDown)
        {
            lock (_Baton)
            {
                if (button == MouseButtons.Left) _LeftDown = isDown;
                else if (button == MouseButtons.Right) _RightDown = isDown;
                else if (button == MouseButtons.None && !isDown) { _LeftDown = false; _RightDown = false; }
            }
        }
    }
}
