/*
 * Plays the same role as the 2D accessor, for three axes. Range and scale-equality changes run
 * through the display queue and block until done, labels and visibility go to the per-axis
 * settings, and the symbol type goes to the axes object. Reads such as the scale-equal set and the
 * visible volume come straight from the viewer without queueing.
 */
namespace ObservatoryLib
{
    public class Axis3dAccessor<TX, TY, TZ> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        DynamicAxes3d<TX, TY, TZ> _Axes;
        public SinglePhysicalAxisSettings X, Y, Z;

        IViewer3d _View;
        SyncDisplayQueue _Async;

        public Axis3dAccessor(
            SyncDisplayQueue queue,
            IViewer3d view,
            DynamicAxes3d<TX,TY,TZ> axes,
            SinglePhysicalAxisSettings xAxis, SinglePhysicalAxisSettings yAxis, SinglePhysicalAxisSettings zAxis)
        {
            _View = view;
            _Async = queue;
            _Axes = axes;
            X = xAxis;
            Y = yAxis;
            Z = zAxis;
        }

        public void SetLabels(string x="X", string y="Y", string z="Z")
        {
            X.AxisLabel = x;
            Y.AxisLabel = y;
            Z.AxisLabel = z;
        }

        /// <summary>
        /// Read directly from the viewer, not through the queue, so it reflects whatever state the
        /// viewer holds at the moment of the call.
        /// </summary>
        public D3Set<bool> GetScaleEqualAxes() { return _View.ScaleEqualAxes; }

        /// <summary>
        /// Passes only the listed axes to the viewer, whereas the other overload passes a single
        /// flag for all axes.
        /// </summary>
        public void SetScaleEquality(bool goNow, params D3[] axes)
        {
            _Async.QueueAndWait((m) => _View.SetAxesEqual(m, goNow, axes));
        }

        public void SetScaleEquality(bool equal, bool goNow = false)
        {
            _Async.QueueAndWait((m) => _View.SetAxesEqual(equal, m, goNow));
        }

        public void SetMin(D3 axis, double value, bool goNow = false)
        {
            _Async.QueueAndWait((m) => _View.SetMin(axis, value, m, goNow));
        }
        public void SetMax(D3 axis, double value, bool goNow = false)
        {
            _Async.QueueAndWait((m) => _View.SetMax(axis, value, m, goNow));
        }

        public void SetMinMax(D3 axis, double min, double max, bool goNow=false)
        {
            _Async.QueueAndWait((m) => _View.SetMinMax(axis, min, max, m, goNow));
        }

        public void SetMinMax(Vector3d min, Vector3d max, bool goNow=false)
        {
            // All three axes change inside one queued action, so the caller waits once; only the Z
            // call gets the waiter m, while X and Y get null.
            _Async.QueueAndWait((m) =>
            {
                _View.SetMinMax(D3.X, min.X, max.X, null, goNow);
                _View.SetMinMax(D3.Y, min.Y, max.Y, null, goNow);
                _View.SetMinMax(D3.Z, min.Z, max.Z, m, goNow);
            });
        }

        public RectangularSolid VisibleVolumeData()
        {
            return _View.VisibleVolumeData();
        }

        public void HideAll()
        {
            X.HideAll();
            Y.HideAll();
            Z.HideAll();
        }

        public void ShowAll()
        {
            X.ShowAll();
            Y.ShowAll();
            Z.ShowAll();
        }

        public void SetAxisSizeFactor(double value) { _View.SetAxisSizeFactor(value); }
        public void SetAxisEqualSymbolType(AxisEqualSymbolType symbolType) { _Axes.SetAxisEqualSymbolType( symbolType); }
    }
}
