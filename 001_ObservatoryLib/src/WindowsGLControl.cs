using System;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    /// <summary>
    /// The core's view of a Windows Forms GL control: its context, its GL channel (OGL behind
    /// SafeGL) and its input events converted to the core's types. Calls that change the control
    /// may come from any thread and are passed to the control's own thread.
    /// </summary>
    public class WindowsGLControl : IGLControl
    {
        private readonly OpenTK.GLControl _Control;
        private GLVersion? _Version;

        public WindowsGLControl(OpenTK.GLControl control)
        {
            _Control = control;
            GLChannel = new SafeGL(new OGL(), OGL.GetStack);

            _Control.Paint += (s, e) => Paint?.Invoke();
            _Control.Resize += (s, e) => Resize?.Invoke();
            _Control.MouseDown += (s, e) => MouseDown?.Invoke(e.ToObs());
            _Control.MouseMove += (s, e) => MouseMove?.Invoke(e.ToObs());
            _Control.MouseWheel += (s, e) => MouseWheel?.Invoke(e.ToObs());
            _Control.MouseUp += (s, e) => MouseUp?.Invoke(e.ToObs());
            _Control.MouseDoubleClick += (s, e) => MouseDoubleClick?.Invoke(e.ToObs());
            _Control.MouseLeave += (s, e) => MouseLeave?.Invoke();
            _Control.KeyDown += (s, e) => KeyDown?.Invoke(e.ToObs());
            _Control.KeyUp += (s, e) => KeyUp?.Invoke(e.ToObs());
            _Control.KeyPress += (s, e) => KeyPress?.Invoke(e.ToObs());
        }

        /// <summary>
        /// The Windows Forms control, for the window that hosts it.
        /// </summary>
        internal System.Windows.Forms.Control Control => _Control;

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
            _Control.MakeCurrent();
        }

        public bool IsCurrent => _Control.Context != null && _Control.Context.IsCurrent;

        public void SwapBuffers()
        {
            _Control.SwapBuffers();
        }

        public int Width => _Control.Width;

        public int Height => _Control.Height;

        public Drawing.Size ClientSize
        {
            get
            {
                var size = _Control.ClientSize;
                return new Drawing.Size(size.Width, size.Height);
            }
        }

        /// <summary>
        /// Created on the control's thread on first use; see Invalidate.
        /// </summary>
        private System.Windows.Forms.Timer _RepaintTimer;

        /// <summary>
        /// Asks for a repaint; from another thread the request is queued on the control's thread.
        /// The repaint is started by a timer tick, which comes only when no other message waits:
        /// Mono serves a window that asks for its next frame while it paints ahead of every other
        /// window, so a figure that animates would otherwise keep the others from ever painting.
        /// </summary>
        public void Invalidate()
        {
            OnControlThread(() =>
            {
                if (_RepaintTimer == null)
                {
                    _RepaintTimer = new System.Windows.Forms.Timer { Interval = 1 };
                    _RepaintTimer.Tick += (s, e) =>
                    {
                        _RepaintTimer.Stop();
                        if (!_Control.IsDisposed)
                            _Control.Invalidate();
                    };
                }
                _RepaintTimer.Start();
            });
        }

        /// <summary>
        /// Disposes the control (and its context) on the control's thread, waiting for it.
        /// </summary>
        public void Dispose()
        {
            if (_Control.IsDisposed)
                return;
            if (_Control.InvokeRequired)
                _Control.Invoke(new Action(_Control.Dispose));
            else
                _Control.Dispose();
        }

        public void BeginInvoke(Action action)
        {
            _Control.BeginInvoke(action);
        }

        /// <summary>
        /// Queued rather than waited for when called from another thread: callers hold locks that
        /// painting on the control's thread also takes.
        /// </summary>
        public void SetLocationAndSize(Drawing.Point point, Drawing.Size size)
        {
            OnControlThread(() => _Control.Bounds = new System.Drawing.Rectangle(point.X, point.Y, size.Width, size.Height));
        }

        /// <summary>
        /// Runs the action now on the control's thread, or queues it there from another thread. A
        /// control already disposed is left alone.
        /// </summary>
        private void OnControlThread(Action action)
        {
            if (_Control.IsDisposed)
                return;
            if (!_Control.InvokeRequired)
            {
                action();
                return;
            }
            try
            {
                _Control.BeginInvoke(action);
            }
            catch (InvalidOperationException) when (_Control.IsDisposed || !_Control.IsHandleCreated)
            {
                // Disposed between the check and the call.
            }
        }
    }
}
