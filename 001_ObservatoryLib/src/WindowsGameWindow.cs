using System;
using System.Collections.Concurrent;
using System.Threading;
using ObservatoryLib.Extensions;
using WinForms = System.Windows.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// A figure window that is its own GL surface: an OpenTK GameWindow seen as both the window
    /// and the GL control. Make it on the message loop thread; a Windows Forms timer there
    /// processes the window's events, runs queued actions and raises Paint after Invalidate, so no
    /// GameWindow.Run loop is needed. Its events are converted through the Windows Forms types, as
    /// for WindowsGLControl. Calls from other threads are queued to that thread.
    /// </summary>
    public class WindowsGameWindow : IObsWindow, IGLControl
    {
        /// <summary>
        /// Milliseconds between two runs of the pump.
        /// </summary>
        private const int _PumpInterval = 10;

        private readonly OpenTK.GameWindow _Window;
        private readonly WinForms.Timer _Pump;
        private readonly int _Thread;
        private readonly ConcurrentQueue<Action> _Queue = new ConcurrentQueue<Action>();
        private volatile bool _Invalidated;
        private volatile bool _Disposed;
        private GLVersion? _Version;

        /// <summary>
        /// Client size at the last resize catch-up (see Pump).
        /// </summary>
        private System.Drawing.Size _LastSize;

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
            _Thread = Environment.CurrentManagedThreadId;
            _Window.Location = new System.Drawing.Point(location.X, location.Y);
            _LastSize = _Window.ClientSize;
            GLChannel = new SafeGL(new OGL(), OGL.GetStack);

            _Window.Resize += (s, e) =>
            {
                Resize?.Invoke();
                Invalidate();
            };
            _Window.Move += (s, e) => LocationChanged?.Invoke();
            _Window.MouseDown += (s, e) => OnMouseDown(e);
            _Window.MouseUp += (s, e) => MouseUp?.Invoke(ToObs(ToSystem(e.Button), 1, e.X, e.Y, 0));
            _Window.MouseMove += (s, e) => MouseMove?.Invoke(ToObs(HeldButtons(e.Mouse), 0, e.X, e.Y, 0));
            // OpenTK counts wheel notches; Windows Forms counts 120 per notch.
            _Window.MouseWheel += (s, e) => MouseWheel?.Invoke(ToObs(HeldButtons(e.Mouse), 0, e.X, e.Y, e.Delta * WinForms.SystemInformation.MouseWheelScrollDelta));
            _Window.MouseLeave += (s, e) => MouseLeave?.Invoke();
            _Window.KeyDown += (s, e) => KeyDown?.Invoke(new KeyEventArgs(ToSystem(e.Key).ToObs()));
            _Window.KeyUp += (s, e) => KeyUp?.Invoke(new KeyEventArgs(ToSystem(e.Key).ToObs()));
            _Window.KeyPress += (s, e) => KeyPress?.Invoke(new KeyPressEventArgs(e.KeyChar));
            // The user closed the window.
            _Window.Closed += (s, e) => Dispose();

            _Pump = new WinForms.Timer { Interval = _PumpInterval };
            _Pump.Tick += (s, e) => Pump();
        }

        public event Action LocationChanged;

        /// <summary>
        /// Raised on the window's thread when the window is being disposed, while its context still
        /// exists.
        /// </summary>
        public event Action Disposing;

        public event Action Paint;
        public event Action Resize;
        public event Action<MouseEventArgs> MouseDown, MouseMove, MouseWheel, MouseUp, MouseDoubleClick;
        public event Action MouseLeave;
        public event Action<KeyEventArgs> KeyDown, KeyUp;
        public event Action<KeyPressEventArgs> KeyPress;

        /// <summary>
        /// Read from the context the first time it is asked for (making the context current).
        /// </summary>
        public GLVersion Version
        {
            get
            {
                if (_Version == null)
                {
                    MakeCurrent();
                    _Version = GLChannel.CheckWarnVersionsStatic();
                }
                return _Version.Value;
            }
        }

        public IGL GLChannel { get; }

        public void MakeCurrent()
        {
            _Window.MakeCurrent();
        }

        public bool IsCurrent => _Window.Context.IsCurrent;

        public void SwapBuffers()
        {
            _Window.SwapBuffers();
        }

        public int Width => _Window.ClientSize.Width;

        public int Height => _Window.ClientSize.Height;

        public Drawing.Size ClientSize
        {
            get
            {
                var size = _Window.ClientSize;
                return new Drawing.Size(size.Width, size.Height);
            }
        }

        /// <summary>
        /// Asks for a repaint, which the pump raises as Paint.
        /// </summary>
        public void Invalidate()
        {
            _Invalidated = true;
        }

        /// <summary>
        /// Queues the action on the window's thread; the pump runs it.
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
            OnWindowThread(() =>
            {
                _Window.Location = new System.Drawing.Point(point.X, point.Y);
                _Window.ClientSize = new System.Drawing.Size(size.Width, size.Height);
            }, false);
        }

        public void Maximize()
        {
            OnWindowThread(() => _Window.WindowState = OpenTK.WindowState.Maximized, false);
        }

        public void Minimize()
        {
            OnWindowThread(() => _Window.WindowState = OpenTK.WindowState.Minimized, false);
        }

        public void Restore()
        {
            OnWindowThread(() => _Window.WindowState = OpenTK.WindowState.Normal, false);
        }

        public void SetLocation(int left, int top, bool wait = false)
        {
            OnWindowThread(() => _Window.Location = new System.Drawing.Point(left, top), wait);
        }

        /// <summary>
        /// rectangle is the window's outer bounds, frame included.
        /// </summary>
        public void SetLocationAndSize(Drawing.Rectangle rectangle, bool wait = false)
        {
            OnWindowThread(() => _Window.Bounds = new System.Drawing.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height), wait);
        }

        public void SetSize(int width, int height, bool wait = false)
        {
            OnWindowThread(() => _Window.Size = new System.Drawing.Size(width, height), wait);
        }

        public void SetWindowTitle(string title)
        {
            OnWindowThread(() => _Window.Title = title, false);
        }

        /// <summary>
        /// Shows the window and starts the pump.
        /// </summary>
        public void Show2()
        {
            OnWindowThread(() =>
            {
                _Window.Visible = true;
                _Pump.Start();
                Invalidate();
            }, true);
        }

        /// <summary>
        /// Closes the window, which disposes it; does nothing if it is already disposed.
        /// </summary>
        public void TryClose()
        {
            OnWindowThread(() => _Window.Close(), false);
        }

        /// <summary>
        /// The window's outer bounds, frame included.
        /// </summary>
        public Drawing.Rectangle LocationAndSize()
        {
            var b = _Window.Bounds;
            return new Drawing.Rectangle(b.X, b.Y, b.Width, b.Height);
        }

        /// <summary>
        /// The window is its own GL control, so the only control it can host is itself, which
        /// needs nothing more.
        /// </summary>
        public void AddSyncHost(IGLControl control)
        {
            if (control != this)
                throw new ArgumentException("A " + nameof(WindowsGameWindow) + " can only host itself.", nameof(control));
        }

        /// <summary>
        /// Stops the pump, raises Disposing and disposes the window, on the window's thread.
        /// </summary>
        public void Dispose()
        {
            OnWindowThread(() =>
            {
                if (_Disposed)
                    return;
                _Disposed = true;
                _Pump.Stop();
                _Pump.Dispose();
                Disposing?.Invoke();
                _Window.Dispose();
            }, true);
        }

        /// <summary>
        /// Runs the action at once on the window's thread; from another thread it is queued for
        /// the pump, and waited for when wait is set. Nothing is done once the window is disposed.
        /// </summary>
        private void OnWindowThread(Action action, bool wait)
        {
            if (_Disposed)
                return;
            if (Environment.CurrentManagedThreadId == _Thread)
            {
                action();
                return;
            }
            if (!wait)
            {
                _Queue.Enqueue(action);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _Queue.Enqueue(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                // A window disposed meanwhile no longer runs its queue.
                while (!done.Wait(_PumpInterval) && !_Disposed)
                {
                }
            }
        }

        /// <summary>
        /// Runs on the window's thread: queued actions, the window's own events, then Paint if a
        /// repaint was asked for.
        /// </summary>
        private void Pump()
        {
            Action action;
            while (!_Disposed && _Queue.TryDequeue(out action))
                action();
            if (_Disposed)
                return;

            _Window.ProcessEvents();
            if (_Disposed || !_Window.Exists)
                return;

            if (_Invalidated)
            {
                _Invalidated = false;
                MakeCurrent();
                // Mesa's software GLX keeps the drawable at its old size until the next swap, so
                // one swap after a size change brings it up to date before drawing.
                if (_Window.ClientSize != _LastSize)
                {
                    _LastSize = _Window.ClientSize;
                    if (!OpenTK.Configuration.RunningOnWindows)
                        _Window.SwapBuffers();
                }
                Paint?.Invoke();
            }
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
