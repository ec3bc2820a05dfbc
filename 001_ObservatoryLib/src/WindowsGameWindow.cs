using System;
using System.Collections.Concurrent;
using ObservatoryLib.Extensions;
using WinForms = System.Windows.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// An OpenTK GameWindow seen as a control: its own events are raised as the control's, through
    /// the Windows Forms types as for WindowsGLControl. Whoever runs the window's loop
    /// (GameWindow.Run) drives it: each update frame runs the actions queued by BeginInvoke, and a
    /// render frame raises Paint when Invalidate asked for it.
    /// </summary>
    public class WindowsGameWindow : IObsControl
    {
        private readonly OpenTK.GameWindow _Window;
        private readonly ConcurrentQueue<Action> _Queue = new ConcurrentQueue<Action>();
        private volatile bool _Invalidated = true;

        /// <summary>
        /// The last mouse press, to recognise a double click.
        /// </summary>
        private WinForms.MouseButtons _LastDownButton = WinForms.MouseButtons.None;
        private DateTime _LastDownTime;
        private System.Drawing.Point _LastDownPoint;

        /// <summary>
        /// Takes over the window; only location's position is used, as the window was made at its
        /// size.
        /// </summary>
        public WindowsGameWindow(OpenTK.GameWindow window, Drawing.Rectangle location)
        {
            _Window = window;
            _Window.Location = new System.Drawing.Point(location.X, location.Y);

            _Window.Resize += (s, e) =>
            {
                Resize?.Invoke();
                Invalidate();
            };
            _Window.UpdateFrame += (s, e) =>
            {
                Action action;
                while (_Queue.TryDequeue(out action))
                    action();
            };
            _Window.RenderFrame += (s, e) =>
            {
                if (!_Invalidated)
                    return;
                _Invalidated = false;
                Paint?.Invoke();
            };
            _Window.MouseDown += (s, e) => OnMouseDown(e);
            _Window.MouseUp += (s, e) => MouseUp?.Invoke(ToObs(ToSystem(e.Button), 1, e.X, e.Y, 0));
            _Window.MouseMove += (s, e) => MouseMove?.Invoke(ToObs(HeldButtons(e.Mouse), 0, e.X, e.Y, 0));
            // OpenTK counts wheel notches; Windows Forms counts 120 per notch.
            _Window.MouseWheel += (s, e) => MouseWheel?.Invoke(ToObs(HeldButtons(e.Mouse), 0, e.X, e.Y, e.Delta * WinForms.SystemInformation.MouseWheelScrollDelta));
            _Window.MouseLeave += (s, e) => MouseLeave?.Invoke();
            _Window.KeyDown += (s, e) => KeyDown?.Invoke(new KeyEventArgs(ToSystem(e.Key).ToObs()));
            _Window.KeyUp += (s, e) => KeyUp?.Invoke(new KeyEventArgs(ToSystem(e.Key).ToObs()));
            _Window.KeyPress += (s, e) => KeyPress?.Invoke(new KeyPressEventArgs(e.KeyChar));
        }

        public event Action Paint;
        public event Action Resize;
        public event Action<MouseEventArgs> MouseDown, MouseMove, MouseWheel, MouseUp, MouseDoubleClick;
        public event Action MouseLeave;
        public event Action<KeyEventArgs> KeyDown, KeyUp;
        public event Action<KeyPressEventArgs> KeyPress;

        public Drawing.Size ClientSize => new Drawing.Size(_Window.ClientSize.Width, _Window.ClientSize.Height);

        /// <summary>
        /// Asks for a repaint, which the next render frame raises as Paint.
        /// </summary>
        public void Invalidate()
        {
            _Invalidated = true;
        }

        /// <summary>
        /// Queues the action for the window's next update frame.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            _Queue.Enqueue(action);
        }

        /// <summary>
        /// Moves the window to point and gives it a client area of size.
        /// </summary>
        public void SetLocationAndSize(Drawing.Point point, Drawing.Size size)
        {
            BeginInvoke(() =>
            {
                _Window.Location = new System.Drawing.Point(point.X, point.Y);
                _Window.ClientSize = new System.Drawing.Size(size.Width, size.Height);
            });
        }

        public void Dispose()
        {
            _Window.Dispose();
        }

        /// <summary>
        /// A second press of the same button within the system's double-click time and distance is
        /// also reported as a double click.
        /// </summary>
        private void OnMouseDown(OpenTK.Input.MouseButtonEventArgs e)
        {
            var button = ToSystem(e.Button);
            var now = DateTime.UtcNow;
            var area = WinForms.SystemInformation.DoubleClickSize;
            bool isDouble = button == _LastDownButton
                && (now - _LastDownTime).TotalMilliseconds <= WinForms.SystemInformation.DoubleClickTime
                && Math.Abs(e.X - _LastDownPoint.X) <= area.Width / 2
                && Math.Abs(e.Y - _LastDownPoint.Y) <= area.Height / 2;

            MouseDown?.Invoke(ToObs(button, isDouble ? 2 : 1, e.X, e.Y, 0));
            if (isDouble)
            {
                MouseDoubleClick?.Invoke(ToObs(button, 2, e.X, e.Y, 0));
                _LastDownButton = WinForms.MouseButtons.None;
            }
            else
            {
                _LastDownButton = button;
                _LastDownTime = now;
                _LastDownPoint = new System.Drawing.Point(e.X, e.Y);
            }
        }

        private static MouseEventArgs ToObs(WinForms.MouseButtons button, int clicks, int x, int y, int delta)
        {
            return new WinForms.MouseEventArgs(button, clicks, x, y, delta).ToObs();
        }

        /// <summary>
        /// The buttons held down, as Windows Forms reports them with a move.
        /// </summary>
        private static WinForms.MouseButtons HeldButtons(OpenTK.Input.MouseState state)
        {
            var result = WinForms.MouseButtons.None;
            if (state.LeftButton == OpenTK.Input.ButtonState.Pressed)
                result |= WinForms.MouseButtons.Left;
            if (state.MiddleButton == OpenTK.Input.ButtonState.Pressed)
                result |= WinForms.MouseButtons.Middle;
            if (state.RightButton == OpenTK.Input.ButtonState.Pressed)
                result |= WinForms.MouseButtons.Right;
            return result;
        }

        /// <summary>
        /// Buttons other than left, middle and right give None.
        /// </summary>
        private static WinForms.MouseButtons ToSystem(OpenTK.Input.MouseButton button)
        {
            switch (button)
            {
                case OpenTK.Input.MouseButton.Left: return WinForms.MouseButtons.Left;
                case OpenTK.Input.MouseButton.Middle: return WinForms.MouseButtons.Middle;
                case OpenTK.Input.MouseButton.Right: return WinForms.MouseButtons.Right;
                default: return WinForms.MouseButtons.None;
            }
        }

        /// <summary>
        /// The Windows Forms key for an OpenTK key, so that the key reaches the core through the
        /// same conversion as a Windows Forms key event. Keys spelled alike in both are matched by
        /// name; keys Windows Forms lacks (F25 to F35) give None.
        /// </summary>
        private static WinForms.Keys ToSystem(OpenTK.Input.Key key)
        {
            switch (key)
            {
                // Windows Forms key events report either side's modifier as the one key.
                case OpenTK.Input.Key.ShiftLeft:
                case OpenTK.Input.Key.ShiftRight: return WinForms.Keys.ShiftKey;
                case OpenTK.Input.Key.ControlLeft:
                case OpenTK.Input.Key.ControlRight: return WinForms.Keys.ControlKey;
                case OpenTK.Input.Key.AltLeft:
                case OpenTK.Input.Key.AltRight: return WinForms.Keys.Menu;
                case OpenTK.Input.Key.WinLeft: return WinForms.Keys.LWin;
                case OpenTK.Input.Key.WinRight: return WinForms.Keys.RWin;
                case OpenTK.Input.Key.Menu: return WinForms.Keys.Apps;
                case OpenTK.Input.Key.BackSpace: return WinForms.Keys.Back;
                case OpenTK.Input.Key.ScrollLock: return WinForms.Keys.Scroll;
                case OpenTK.Input.Key.KeypadDivide: return WinForms.Keys.Divide;
                case OpenTK.Input.Key.KeypadMultiply: return WinForms.Keys.Multiply;
                case OpenTK.Input.Key.KeypadSubtract: return WinForms.Keys.Subtract;
                case OpenTK.Input.Key.KeypadAdd: return WinForms.Keys.Add;
                case OpenTK.Input.Key.KeypadDecimal: return WinForms.Keys.Decimal;
                case OpenTK.Input.Key.KeypadEnter: return WinForms.Keys.Enter;
                case OpenTK.Input.Key.Tilde: return WinForms.Keys.Oemtilde;
                case OpenTK.Input.Key.Minus: return WinForms.Keys.OemMinus;
                case OpenTK.Input.Key.Plus: return WinForms.Keys.Oemplus;
                case OpenTK.Input.Key.BracketLeft: return WinForms.Keys.OemOpenBrackets;
                case OpenTK.Input.Key.BracketRight: return WinForms.Keys.OemCloseBrackets;
                case OpenTK.Input.Key.Semicolon: return WinForms.Keys.OemSemicolon;
                case OpenTK.Input.Key.Quote: return WinForms.Keys.OemQuotes;
                case OpenTK.Input.Key.Comma: return WinForms.Keys.Oemcomma;
                case OpenTK.Input.Key.Period: return WinForms.Keys.OemPeriod;
                case OpenTK.Input.Key.Slash: return WinForms.Keys.OemQuestion;
                case OpenTK.Input.Key.BackSlash: return WinForms.Keys.OemPipe;
                case OpenTK.Input.Key.NonUSBackSlash: return WinForms.Keys.OemBackslash;
            }
            if (key >= OpenTK.Input.Key.Keypad0 && key <= OpenTK.Input.Key.Keypad9)
                return WinForms.Keys.NumPad0 + (key - OpenTK.Input.Key.Keypad0);
            if (key >= OpenTK.Input.Key.Number0 && key <= OpenTK.Input.Key.Number9)
                return WinForms.Keys.D0 + (key - OpenTK.Input.Key.Number0);

            WinForms.Keys result;
            if (Enum.TryParse(key.ToString(), out result))
                return result;
            return WinForms.Keys.None;
        }
    }
}
