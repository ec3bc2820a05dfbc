using System;
using System.Threading;
using System.Windows.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// Runs the Windows Forms message loop on the thread that claimed it (the thread that called
    /// Platform.Init). Actions queued with BeginInvoke run on that thread, also when they are
    /// queued before the loop starts: they run once it does. The loop ends when the last figure
    /// window has closed.
    /// </summary>
    public class NetFormsThreadRunner : IThreadRunner
    {
        /// <summary>
        /// The one runner; there is only one message loop thread per process.
        /// </summary>
        public static NetFormsThreadRunner Only { get; } = new NetFormsThreadRunner();

        /// <summary>
        /// A hidden control whose handle belongs to the message loop thread; BeginInvoke and Invoke
        /// go through it.
        /// </summary>
        private Control _Marshal;

        /// <summary>
        /// Set before the loop starts and cleared after it ends. Application.MessageLoop cannot
        /// serve here because it only answers for the calling thread.
        /// </summary>
        private volatile bool _Running;

        private NetFormsThreadRunner()
        {
        }

        /// <summary>
        /// Claims the calling thread for the message loop. Call once, on the thread that will call
        /// ApplicationRun (ExtensionsIThreadRunner.TrySetMessageLoopThread makes sure of that).
        /// </summary>
        public void SetMessageLoopThread()
        {
            // OpenTK must choose its native (X11, Windows) backend before Windows Forms touches the
            // display, because its SDL2 backend cannot draw into another toolkit's windows. Repeat
            // calls return the first instance.
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions { Backend = OpenTK.PlatformBackend.PreferNative });

            var marshal = new Control();
            // Reading Handle creates it now, so it belongs to this thread whichever thread invokes
            // first.
            _ = marshal.Handle;
            _Marshal = marshal;
        }

        /// <summary>
        /// Queues the action on the message loop thread and returns at once.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            Marshal().BeginInvoke(action);
        }

        public bool IsAppRunning()
        {
            return _Running;
        }

        /// <summary>
        /// Runs the message loop on the calling thread, which must be the claimed one, until the
        /// last figure window has closed (the active-figure count falls to 0). A loop in which no
        /// figure is ever shown runs until the process ends.
        /// </summary>
        public void ApplicationRun()
        {
            // A loop on any other thread would never run the actions queued for the claimed one.
            if (!this.IsMessageLoopThread())
                throw new InvalidOperationException("The message loop must run on the thread that called ObservatoryLib.Platform.Init() (thread " + ExtensionsIThreadRunner.MessageLoopThread + "), not on thread " + Environment.CurrentManagedThreadId + ".");
            _Running = true;
            try
            {
                WatchForLastFigure();
                Application.Run();
            }
            finally
            {
                _Running = false;
            }
        }

        /// <summary>
        /// Runs the function on the message loop thread and returns its result. It runs at once
        /// when called on that thread, or while no loop is running to serve the request.
        /// </summary>
        internal T Invoke<T>(Func<T> function)
        {
            if (_Marshal == null || !_Marshal.InvokeRequired || !_Running)
                return function();
            return (T)_Marshal.Invoke(function);
        }

        /// <summary>
        /// Waits off the loop thread until the active-figure waiter is set (the last figure window
        /// has closed), then ends the loop on its own thread. If a figure opened again in between,
        /// the waiter was reset, and the watch starts anew.
        /// </summary>
        private void WatchForLastFigure()
        {
            var waiter = PlatformBase.AllActiveFiguresWaiter;
            var watcher = new Thread(() =>
            {
                waiter.Wait();
                BeginInvoke(() =>
                {
                    if (PlatformBase.NumberOfActiveFigures == 0)
                        Application.ExitThread();
                    else
                        WatchForLastFigure();
                });
            });
            watcher.IsBackground = true;
            watcher.Name = "Last figure watcher";
            watcher.Start();
        }

        private Control Marshal()
        {
            if (_Marshal == null)
                throw new InvalidOperationException("The message loop thread has not been set. Call ObservatoryLib.Platform.Init() first.");
            return _Marshal;
        }
    }
}
