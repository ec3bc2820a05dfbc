using System;
using System.Collections.Generic;
using System.IO;

namespace ObservatoryLib
{
    /// <summary>
    /// Captures a frame on request. Requests are armed through _FrameComplete, so a request takes
    /// effect at the FrameIsNowReadable call after the one that follows it, never partway through a
    /// frame.
    /// </summary>
    public class ScreenShotSaver : IScreenShotSaver
    {
        bool _ScreenShotRequested = false;
        string _ScreenShotFilename;
        /// <summary>
        /// The waiters of the requests armed for the next capture, released together after it.
        /// </summary>
        List<IResetWaiter> _ScreenShotResets = new List<IResetWaiter>();
        Action<Drawing.Bitmap> _Callback;
        IRenderer _Renderer;

        public string Name { get; set; }

        bool _Enabled = true;
        Queue<Action> _FrameComplete = new Queue<Action>();
        readonly object _Baton = new object();
        public ScreenShotSaver()
        { }

        public void SetRenderer(IRenderer renderer)
        {
            _Renderer = renderer;
        }

        void W(string s) { }

        public void EnableDisable(bool enable)
        {
            if (_Enabled == enable) return;
            _Enabled = enable;
            W("Enable/disable: " + enable);
        }

        public void SaveScreenShot(string filename, bool wait)
        {
            // A null filename asks the user for one through a save dialog when the bitmap arrives.
            // It is set with the bitmap, so each request saves to its own name.
            ObtainScreenShot(wait, bmp =>
            {
                _ScreenShotFilename = filename;
                SaveScreenshotIfDesired(bmp);
            });
        }

        public void ObtainScreenShot(bool wait, Action<Drawing.Bitmap> callback)
        {
            W("Obtaining a screenshot!");
            IResetWaiter waiter;
            lock (_Baton)
            {
                // While disabled, the callback gets a null bitmap at once, so callers waiting on
                // it do not hang.
                if(!_Enabled)
                {
                    W("Declining to obtain a screenshot because disabled.");
                    if (callback != null)
                        callback(null);
                    return;
                }
                // Arming is deferred to the end of the next readable frame, so the captured frame
                // is rendered after this request. Requests armed for the same capture each get
                // its bitmap and are each released.
                waiter = new ResetWaiter();
                _FrameComplete.Enqueue(() => {
                    _ScreenShotRequested = true;
                    _Callback += callback;
                    _ScreenShotResets.Add(waiter);
                });
                // A figure at rest draws no frames, so the two frames the request needs (one to
                // arm it, one to capture) are asked for here and when it is armed.
                _Renderer?.Control?.Invalidate();
                // When not waiting, the waiter is set before Wait below, so this call returns at
                // once.
                if (!wait)
                    waiter.Set();
            }
            waiter.Wait();
        }

        string GetFilenameFromDialog()
        {
            // Held keys are cleared before the modal dialog, which would otherwise swallow their
            // key-up events.
            Inputs.ClearKeysDown();
            return PlatformInjectionFactory.GetMessageBoxShower().GetSaveFilenameFromDialog("ScreenShot.png", ".png", "PNG|*.png");
        }

        void SaveScreenshotIfDesired(Drawing.Bitmap bmp)
        {
            if(bmp == null)
            {
                _ScreenShotFilename = null;
                return;
            }
            if (_ScreenShotFilename == null)
                _ScreenShotFilename = GetFilenameFromDialog();
            if (_ScreenShotFilename == null)
            {
                OConsole.WriteLine("Could not save screenshot because no filename was provided.");
            }
            else
            {
                var dir = Path.GetDirectoryName(_ScreenShotFilename);
                // A relative name with no directory part is saved to the current directory. A
                // missing directory throws before anything is written.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    throw new Exception("Could not save screenshot because the directory: " + dir + " does not exist.");
                bmp.Save(_ScreenShotFilename);
            }
            // The filename is used for a single shot only.
            _ScreenShotFilename = null;
        }

        public void FrameIsNowReadable()
        {
            lock (_Baton)
            {
                W("Frame is readable with request? " + _ScreenShotRequested);
                if (_ScreenShotRequested)
                {
                    _ScreenShotRequested = false;
                    // The capture runs under _Baton, so callbacks must not call back into this
                    // saver or they will deadlock.
                    var bmp = _Renderer.ReadPixels();
                    try
                    {
                        if (_Callback != null)
                        {
                            _Callback(bmp);
                        }
                    }
                    finally
                    {
                        // Released also when a callback throws (saving into a directory that
                        // does not exist), so the callers waiting for the shot go on, and the
                        // callbacks are not run again at the next capture.
                        _Callback = null;
                        foreach (var waiter in _ScreenShotResets)
                            waiter.Set();
                        _ScreenShotResets.Clear();
                    }
                }
                while (_FrameComplete.Count > 0)
                    _FrameComplete.Dequeue()();
                if (_ScreenShotRequested)
                    _Renderer.Control?.Invalidate();
            }
        }
    }
}
