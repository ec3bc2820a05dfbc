/*
 * Queues pick requests, each pairing a mouse event with a callback, and answers them later in one
 * batch. SetRenderer supplies the pixel reader, and RequestClickPick refuses requests until it has
 * one. ReadClickPick takes the whole queue, reads the pick id under each request's mouse position
 * and hands the id's Name to that request's callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Carries one pending pick: the mouse event whose X and Y are read, and the callback that
    /// later gets the same event wrapped with the name found there.
    /// </summary>
    public class ClickPickFrameRequest
    {
        public MouseEventArgs Mouse;
        public Action<MouseEventIdArgs> CallBack;

        public void DoCallBack(Name name)
        {
            CallBack(new MouseEventIdArgs(Mouse, name));
        }
        public ClickPickFrameRequest(MouseEventArgs mouse, Action<MouseEventIdArgs> callBack)
        {
            this.Mouse = mouse;
            this.CallBack = callBack;
        }
    }

    public class ClickPickHost
    {
        Stopwatch w = new Stopwatch();
        List<ClickPickFrameRequest> _Requests = new List<ClickPickFrameRequest>();

        /// <summary>
        /// Every request made before the read is kept; the read answers each, in the order made.
        /// </summary>
        public bool ClickPickRequested => _Requests.Count > 0;

        public void RequestClickPick(ClickPickFrameRequest request)
        {
            // SetRenderer must be called before any request is made.
            if (_ReadPixel == null) throw new Exception("Cannot read click pick beause no method has been provided to read a specified pixel's ID");
            _Requests.Add(request);
        }

        Func<int, int, PickId> _ReadPixel;

        public void SetRenderer(IRenderer renderer)
        {
            // The lambda captures the renderer, so every later read goes to the renderer from the
            // most recent SetRenderer call.
            _ReadPixel = (i, j) => { return renderer.ReadPixel(i, j); };
        }

        public void ReadClickPick()
        {
            Shorthand.Start("ReadClickPickInHost");
            // An empty queue is an error, so callers test ClickPickRequested before reading.
            if (_Requests.Count == 0) throw new Exception("Cannot read click pick when no request has been made.");
            var requests = _Requests;
            // A fresh list goes in before any callback runs, so a request made inside a callback
            // waits for the next read and never changes the list being looped over.
            _Requests = new List<ClickPickFrameRequest>();
            foreach (var request in requests)
            {
                // Each request is read at its own mouse position, so one batch can resolve
                // different items.
                Name name = _ReadPixel(request.Mouse.X, request.Mouse.Y).Name;
                Shorthand.Start("ClickPickCallBack");
                request.DoCallBack(name);
                Shorthand.Stop("ClickPickCallBack");
            }
            Shorthand.Stop("ReadClickPickInHost");
        }
    }
}
