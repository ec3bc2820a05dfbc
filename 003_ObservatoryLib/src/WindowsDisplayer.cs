using System;
using System.Linq;
using System.Threading;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// This class creates, maintains, and closes a single window 
    /// in a given thread to display a figure.
    /// This class will always put its window on the thread passed 
    /// to it in its constructor
    /// </summary>
    public class WindowsDisplayer : IWindowDisplayer
    {
        private FigureWindow _FigureWindow;

        private readonly IThreadRunner _Thread;
        private readonly IWindowMaker _Window;

        private void W(string s)
        {
            OConsole.WriteLine("WD [ThreadId=" + System.Environment.CurrentManagedThreadId + "]: " +  s);
        }

        public event Action<IWindowDisplayer> Disposing;
        public event Action NowDisplaying;

        private readonly ManualResetEventSlim _FirstFrame = new ManualResetEventSlim();
        readonly Guid _Id = Guid.NewGuid();
        private readonly object _Baton = new object();

        /// <summary>
        /// Create a window displayer
        /// </summary>
        /// <param name="thread">The thread on which this class will disply its windows</param>
        /// <param name="window">The class that understands how to create windows and controls for the displayer's platform</param>
        public WindowsDisplayer(IThreadRunner thread, IWindowMaker window)
        {
            _Thread = thread;
            _Window = window;
        }

        /// <summary>
        /// Display a figure in a new window. Returns a handle to the figure
        /// which can be used to save the image
        /// </summary>
        /// <param name="figure"></param>
        /// <param name="location"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public FigureWindow Display(Figure figure, Rectangle location, string title = null)
        {
            // We cannot call this twice -- it is programmer error to do so.
            if (_FigureWindow != null)
                return _FigureWindow;

            W("Displaying figure");
            // The handle is returned before the window exists. The window is attached later, on
            // the runner's thread, through SetWindow.
            _FigureWindow = new FigureWindow(figure, null, _Id);
            // Queued rather than run inline, so Display returns without waiting for the window.
            _Thread.BeginInvoke(() => CreateAndShowWindow(figure, location, title));
            return _FigureWindow;
        }

        private void WaitForFirst()
        {
            // Waiting on the runner's own thread would block the queued window creation, so the
            // first frame could never arrive.
            if (_Thread.IsMessageLoopThread())
                throw new Exception("Cannot wait on message loop thread (" + Environment.CurrentManagedThreadId + "). Consider using \"await plot.DisplayAsync();\" instead.");

            W("Waiting for first frame.");
            _FirstFrame.Wait();
            W("Wait complete");
        }

        private void CreateAndShowWindow(Figure figure, Rectangle location, string title)
        {
            lock (_Baton)
            {
                W("Got to CreateAndShowWindow");
                IObsWindow window = _Window.MakeWindow(_Id, location, title);
                IGLControl control = _Window.MakeControl();

                var host = figure.Host;
                //Wait until this point to attach the control so the sync's Window member is set
                host.TryAttachToControl(control);

                window.AddSyncHost(host.Control);

                PlatformInjectionFactory.GetDiagnosticCache().SaveCompositionUsage(host.Syncs.ToList());
                
                // Each sync reports separately. The first frame counts as done only when all of
                // them have settled once.
                foreach (var s in host.Syncs)
                    s.FirstSettled += () => OnFirstSettled(host);

                // Closing the window disposes the host first, then raises Disposing, which lowers
                // the active figure count.
                window.Disposing += () =>
                {   //The user closed the window so shut down the component animations
                    host.Dispose();
                    if (Disposing != null)
                        Disposing(this);
                };

                window.Show2();
                // The window is handed to the figure handle only after it has been shown.
                _FigureWindow.SetWindow(window);

                // Raised last, inside the lock, so the figure is counted only once its window is
                // fully set up.
                if (NowDisplaying != null)
                    NowDisplaying();
            }

            // Called outside the lock. It starts the application loop only if none is running yet.
            _Thread.TryApplicationRun();
        }

        private void OnFirstSettled(ObservatoryLib.MultiSyncHost host)
        {
            // The sync that settles last is the one that completes both the blocking wait and the
            // awaitable handle.
            if (host.Syncs.All(i => i.SettledOnce))
            {
                _FirstFrame.Set();
                _FigureWindow._WaitForDisplay.SetResult(true);
            }
        }
    }
}
