using System;
using System.Windows.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// A figure window: a Windows Forms form that hosts a GL control. It is made on the message
    /// loop thread; its members may be called from any thread and are passed to that thread
    /// (waiting for them only when asked to). Once the window is disposed they do nothing.
    /// </summary>
    public class NetObsWindow : Form, IObsWindow
    {
        private event Action _LocationChanged;
        private event Action _Disposing;

        /// <summary>
        /// location is the window's outer bounds, frame included. The id becomes the form's Name.
        /// </summary>
        public NetObsWindow(Guid id, Drawing.Rectangle location, string title)
        {
            Name = id.ToString();
            StartPosition = FormStartPosition.Manual;
            Bounds = new System.Drawing.Rectangle(location.X, location.Y, location.Width, location.Height);
            Text = title;
        }

        /// <summary>
        /// Raised when the window moves. Form has its own LocationChanged event, so this one is
        /// reached through IObsWindow.
        /// </summary>
        event Action IObsWindow.LocationChanged
        {
            add { _LocationChanged += value; }
            remove { _LocationChanged -= value; }
        }

        /// <summary>
        /// Raised on the window's thread when the window is being disposed (after the user or
        /// TryClose closed it), while its controls still exist. Reached through IObsWindow, as
        /// Control already has a Disposing property.
        /// </summary>
        event Action IObsWindow.Disposing
        {
            add { _Disposing += value; }
            remove { _Disposing -= value; }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            _LocationChanged?.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose may be called again after the window is disposed; the event is raised once.
            if (disposing && !IsDisposed)
                _Disposing?.Invoke();
            base.Dispose(disposing);
        }

        public void Maximize()
        {
            OnWindowThread(() => WindowState = FormWindowState.Maximized, false);
        }

        public void Minimize()
        {
            OnWindowThread(() => WindowState = FormWindowState.Minimized, false);
        }

        public void Restore()
        {
            OnWindowThread(() => WindowState = FormWindowState.Normal, false);
        }

        public void SetLocation(int left, int top, bool wait = false)
        {
            OnWindowThread(() => Location = new System.Drawing.Point(left, top), wait);
        }

        public void SetLocationAndSize(Drawing.Rectangle rectangle, bool wait = false)
        {
            OnWindowThread(() => Bounds = new System.Drawing.Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height), wait);
        }

        public void SetSize(int width, int height, bool wait = false)
        {
            OnWindowThread(() => Size = new System.Drawing.Size(width, height), wait);
        }

        public void SetWindowTitle(string title)
        {
            OnWindowThread(() => Text = title, false);
        }

        /// <summary>
        /// Shows the window, waiting for it when called from another thread.
        /// </summary>
        public void Show2()
        {
            OnWindowThread(Show, true);
        }

        /// <summary>
        /// Closes the window, which disposes it; does nothing if it is already disposed.
        /// </summary>
        public void TryClose()
        {
            OnWindowThread(Close, false);
        }

        /// <summary>
        /// The window's outer bounds, frame included.
        /// </summary>
        public Drawing.Rectangle LocationAndSize()
        {
            var b = Bounds;
            return new Drawing.Rectangle(b.X, b.Y, b.Width, b.Height);
        }

        /// <summary>
        /// Puts the GL control inside the window, filling its client area. The control must be a
        /// WindowsGLControl.
        /// </summary>
        public void AddSyncHost(IGLControl control)
        {
            var glControl = control as WindowsGLControl;
            if (glControl == null)
                throw new ArgumentException("A " + nameof(NetObsWindow) + " can only host a " + nameof(WindowsGLControl) + ".", nameof(control));

            OnWindowThread(() =>
            {
                glControl.Control.Dock = DockStyle.Fill;
                Controls.Add(glControl.Control);
            }, true);
        }

        /// <summary>
        /// Runs the action on the window's thread: at once when already there, otherwise waiting
        /// for it (wait) or queueing it. Nothing is done once the window is disposed.
        /// </summary>
        private void OnWindowThread(Action action, bool wait)
        {
            if (IsDisposed)
                return;
            if (!InvokeRequired)
            {
                action();
                return;
            }
            try
            {
                if (wait)
                    Invoke(action);
                else
                    BeginInvoke(action);
            }
            catch (InvalidOperationException) when (IsDisposed || !IsHandleCreated)
            {
                // Disposed between the check and the call.
            }
        }
    }
}
