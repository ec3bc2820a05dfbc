/*
 * Controls the window that shows a Figure. Title, size, position, minimize, maximize, restore and
 * close requests run at once when a window is present; otherwise they are queued and then replayed
 * in order by SetWindow. WindowCloseWaiter lets callers block until the window closes: it is set
 * through the close action the constructor registers on the figure, which the figure runs when it
 * raises Disposing, and SetWindow resets it.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObservatoryLib
{
    /// <summary>
    /// This class is just a window controller, to manage resize/minimize/maximize/restore behavior.
    /// </summary>
    public class FigureWindow
    {
        public Figure Figure;
        public IObsWindow _Window;
        public Task WaitForDisplay { get { return _WaitForDisplay.Task; } }
        public Guid WindowId;
        public System.Threading.ManualResetEventSlim WindowCloseWaiter;
        public TaskCompletionSource<bool> _WaitForDisplay = new TaskCompletionSource<bool>();

        protected bool _Displaying { get { return _Window != null; } }

        private object _Baton = new object();
        /// <summary>
        /// Actions requested before a window exists, replayed first-in first-out by SetWindow.
        /// </summary>
        private Queue<Action> _DisplayQueue = new Queue<Action>();


        public FigureWindow(Figure figure, IObsWindow window, Guid id)
        {
            Figure                  = figure;
            _Window                 = window;
            this.WindowId           = id;
            // Starts signalled when no window was given, so a wait on it returns at once until
            // SetWindow supplies a window and resets it.
            this.WindowCloseWaiter  = new System.Threading.ManualResetEventSlim(!_Displaying); 

            // Replaces any close action the figure already had, so only the latest FigureWindow
            // built for a figure is signalled.
            Figure.SetFigureWindowCloseAction(() => { WindowCloseWaiter.Set(); });
        }

        public void SetWindowTitle(string title)
        {
            DoNowOrOnInit(() =>
            {
                _Window.SetWindowTitle(title);
            });
        }
        public void SetWindow(IObsWindow window)
        {
            lock (_Baton)
            {
                _Window = window;
                WindowCloseWaiter.Reset();
                // Replay happens under the same lock DoNowOrOnInit takes, so no request can run or
                // be queued between the window being set and the backlog being drained.
                while (_DisplayQueue.Count > 0)
                {
                    var a = _DisplayQueue.Dequeue();
                    a?.Invoke();
                }
            }
        }

        public void MaximizeWindow()
        {
            DoNowOrOnInit(() =>
            {
                _Window.Maximize();
            });
        }

        public void MinimizeWindow()
        {
            DoNowOrOnInit(() =>
            {
                _Window.Minimize();
            });
        }

        public void RestoreWindow()
        {
            DoNowOrOnInit(() =>
            {
                _Window.Restore();
            });
        }

        public void SetWindowLocationAndSize(Rectangle location)
        {
            DoNowOrOnInit(() =>
            {
                _Window.SetLocationAndSize(location, true);
            });
        }

        public void SetWindowLocation(int left, int top)
        {
            DoNowOrOnInit(() =>
            {
                _Window.SetLocation(left, top, true);
            });
        }

        public void SetWindowSize(int width, int height)
        {
            DoNowOrOnInit(() =>
            {
                _Window.SetSize(width, height, true);
            });
        }

        public Rectangle LocationAndSize()
        {
            // Unlike the setters this is not queued; with no window it returns an all-zero
            // rectangle.
            if ( !_Displaying )
                return new Rectangle(0,0,0,0);
            return _Window.LocationAndSize();
        }

        public void CloseWindow()
        {
            DoNowOrOnInit(() =>
            {
                _Window.TryClose();
            });
        }

        private void DoNowOrOnInit(Action a)
        {
            lock (_Baton)
            {
                if (!_Displaying)
                    _DisplayQueue.Enqueue(a);
                else
                    a();
            }
        }
    }
}
