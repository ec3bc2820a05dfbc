using System;
using System.Diagnostics;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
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
        ClickPickFrameRequest _Request;

        /// <summary>
        /// Only one request is kept. A second request before the read replaces the first.
        /// </summary>
        public bool ClickPickRequested => _Request != null;

        public void RequestClickPick(ClickPickFrameRequest request)
        {
            // SetRenderer must be called before any request is made.
            if (_ReadPixel == null) throw new Exception("Cannot read click pick beause no method has been provided to read a specified pixel's ID");
            _Request = request;
        }

        Func<int, int, PickId> _ReadPixel;

        public void SetRenderer(IRenderer renderer)
        {
            _ReadPixel = (i, j) => { return renderer.ReadPixel(i, j); };
        }

        public void ReadClickPick()
        {
            Shorthand.Start("ReadClickPickInHost");
            if (_Request == null) throw new Exception("Cannot read click pick when no request has been made.");
            Name name = _ReadPixel(_Request.Mouse.X, _Request.Mouse.Y).Name;
            Shorthand.Start("ClickPickCallBack");
            _Request.DoCallBack(name);
            Shorthand.Stop("ClickPickCallBack");
            // Cleared after the callback, so ClickPickRequested stays true while the callback
            // runs.
            _Request = null;
            Shorthand.Stop("ReadClickPickInHost");
        }
    }
}
