/*
 * Gives scripts a handle on a 2D plot's axes. Range and scale-equality changes are queued onto the
 * display queue, and the caller blocks until they are done. Label and visibility changes go
 * straight to the per-axis settings objects. Size factors are passed to the viewer directly,
 * without the queue.
 */
namespace ObservatoryLib
{
    public class Axis2dAccessor<TX, TY> where TX : struct, IReal<TX> where TY: struct, IReal<TY>
    {
        public SinglePhysicalAxisSettings X, Y;

        IViewer2d _View;
        SyncDisplayQueue _Async;

        public Axis2dAccessor(
            SyncDisplayQueue queue,
            IViewer2d view,
            SinglePhysicalAxisSettings xAxis, SinglePhysicalAxisSettings yAxis)
        {
            _View = view;
            _Async = queue;
            X = xAxis;
            Y = yAxis;
        }

        public void SetMinMax(D2 axis, double min, double max, bool goNow = false)
        {
            // Both checks run on the caller's thread before anything is queued, so a bad range
            // such as min 5 and max 5 throws here and the view is never touched.
            if (max <= min) throw new System.Exception("Max must be greater than Min.  Cannot set axis range: " + min + " -> " + max);
            if (!ObsMath.IsOK(min) || !ObsMath.IsOK(max)) throw new System.Exception("Cannot set axis range.  Cannot set axis range: " + min + " -> " + max);

            _Async.QueueAndWait((m) => _View.SetMinMax(axis, min, max, m, goNow));
        }

        public void SetScaleEquality(bool equal, bool goNow = false)
        {
            _Async.QueueAndWait((m) => _View.SetAxesEqual( equal, m, goNow));
        }

        public void HideAll()
        {
            X.HideAll();
            Y.HideAll();
        }

        public void ShowAll()
        {
            X.ShowAll();
            Y.ShowAll();
        }

        public void SetAxisSizeFactor(double value) { _View.SetAxisSizeFactor(value); }
        public void SetAxisSizeFactor(double x, double y) { _View.SetAxisSizeFactor(new Vector2d(x, y)); }

        public void SetLabels(string x="X", string y="Y")
        {
            X.AxisLabel = x;
            Y.AxisLabel = y;
        }
    }
}
