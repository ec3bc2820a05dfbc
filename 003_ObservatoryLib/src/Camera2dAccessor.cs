/*
 * Exposes the 2D camera to scripts. Queries of the visible area and pixel conversions go straight
 * to the viewing manager, while every change goes through Execute. Execute either queues the
 * change on the display queue and blocks until it is done, or runs it at once on the calling
 * thread with no waiter. View changes such as look, zoom, area and min/max go to the viewing
 * manager. The Reset* methods with nullable typed bounds go to the camera man instead, and Reset
 * uses the camera man's recommendation to rebuild the view.
 */
using System;

namespace ObservatoryLib
{
    public class Camera2dAccessor<TX,TY> where TX : struct, IReal<TX> where TY: struct, IReal<TY>
    {
        ViewingManager2d _View;
        SyncDisplayQueue _Async;

        /// <summary>
        /// Converts the double-based corners of a RectangularArea into typed V2 values for the
        /// camera man's nullable overloads.
        /// </summary>
        TypeFactory<TX, TY> _Factory = new TypeFactory<TX, TY>();

        CameraMan2<TX, TY> _CameraMan;

        public Camera2dAccessor(
            ViewingManager2d view,
            CameraMan2<TX, TY> cameraMan,
            SyncDisplayQueue displayQueue)
        {
            _View = view;
            _CameraMan = cameraMan;
            _Async = displayQueue;
        }

        public Vector2d VisibleCenter() { return _View.VisibleAreaData().Center; }
        public RectangularArea VisibleArea() { return _View.VisibleAreaData(); }
        public Vector2d GetPixel(Vector2d data) { return _View.ToPixels(_View.To3d(data)); }
        public Vector2d PixelToDataCoords(Vector2d pixel) { return _View.PixelToDataCoords(pixel); }
        public RectangularArea PixelArea() { return _View.PixelArea(); }

        public void LookAt(Vector2d position, bool goNow=false, bool waitForCompletion=true)
        {
            Execute((m) => _View.LookAt(position, m,goNow), waitForCompletion);
        }

        /// <summary>
        /// With waitForCompletion false, the action runs inline with a null waiter, so the view
        /// methods must accept null for m. With true, the caller blocks until the queued action
        /// completes.
        /// </summary>
        private void Execute(Action<IResetWaiter> action, bool waitForCompletion)
        {
            if (waitForCompletion) _Async.QueueAndWait(action);
            else action(null);
        }

        /// <summary>
        /// Unlike the other changes, zoom defaults goNow to true.
        /// </summary>
        public void Zoom(double factor, bool goNow=true, bool waitForCompletion=true)
        {
            Execute((m)=>_View.Zoom( factor, m, goNow), waitForCompletion);
        }

        public void SetMinMax(Vector2d min, Vector2d max, bool goNow=false, bool waitForCompletion=true)
        {
            SetVisibleArea(RectangularArea.FromMinMax(min, max), goNow, waitForCompletion);
        }

        public void SetVisibleArea(RectangularArea area, bool goNow=false, bool waitForCompletion=true)
        {
            Execute((m)=> _View.ZoomToArea(area, m, goNow), waitForCompletion);
        }

        public void SetMinMax(D2 axis, double min, double max, bool goNow = false, bool waitForCompletion = true)
        {
            Execute((m)=> _View.SetMinMax(axis, min, max, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Converts both corners to typed values and sets all four bounds in one call, taking X
        /// from the corners' X and Y from their Y.
        /// </summary>
        public void ResetMinMax(RectangularArea area, bool waitForCompletion=true)
        {
            var minPoint = _Factory.GetV2(area.Min);
            var maxPoint = _Factory.GetV2(area.Max);
            this.ResetMinMax(minPoint.X, maxPoint.X, minPoint.Y, maxPoint.Y, waitForCompletion);
        }

        /// <summary>
        /// Nullable bounds let a caller set some limits and pass null for others; what null means
        /// is left to the camera man.
        /// </summary>
        public void ResetMinMax(TX? minX, TX? maxX, TY? minY, TY? maxY, bool waitForCompletion=true)
        {
            Execute((m)=> _CameraMan.SetMinMax(minX, maxX, minY, maxY, m), waitForCompletion);
        }

        public void ResetMinMaxX(TX? min, TX? max, bool waitForCompletion=true)
        {
            Execute((m)=>_CameraMan.SetMinMaxX(min, max, m), waitForCompletion);
        }

        public void ResetMinMaxY(TY? min, TY? max, bool waitForCompletion=true)
        {
            Execute((m)=>_CameraMan.SetMinMaxY(min, max, m), waitForCompletion);
        }

        public void ResetMinX(TX? value, bool waitForCompletion=true)
        {
            Execute((m)=>_CameraMan.SetMinX(value, m), waitForCompletion);
        }

        public void ResetMaxX(TX? value, bool waitForCompletion=true)
        {
            Execute((m)=>_CameraMan.SetMaxX(value, m), waitForCompletion);
        }

        public void ResetMinY(TY? value, bool waitForCompletion=true)
        {
            Execute((m)=>_CameraMan.SetMinY(value, m), waitForCompletion);
        }

        public void ResetMaxY(TY? value, bool waitForCompletion=true)
        {
            Execute((m)=>_CameraMan.SetMaxY(value, m), waitForCompletion);
        }

        public void Reset(bool goNow = false, bool waitForCompletion=true)
        {
            Execute((m)=>
            {
                // Every component of the recommendation is read with .Value, so each of the four
                // must be present; a missing one throws InvalidOperationException inside the
                // action.
                var re = _CameraMan.GetRecommendation(true);
                var area = RectangularArea.FromMinMax(new Vector2d(re.MinValue.X.Value, re.MinValue.Y.Value), new Vector2d(re.MaxValue.X.Value, re.MaxValue.Y.Value));
                _View.ResetConversion(area, m, goNow);
            }, waitForCompletion);
        }

        public void ResetForItem(IPhysicalSyncable<V2<TX,TY>> item, bool goNow = false, bool waitForCompletion=true)
        {
            // Wraps the single item in a one-element array and reuses ResetForItems.
            ResetForItems(new IPhysicalSyncable<V2<TX,TY>>[] { item }, goNow, waitForCompletion);
        }

        public void ResetForItems(IPhysicalSyncable<V2<TX,TY>>[] items, bool goNow = false, bool waitForCompletion=true)
        {
            Execute((m) =>
            {
                // Unlike Reset, the recommendation is computed only from the given items, then
                // turned into a data area the same way.
                var re = _CameraMan.CalculateRecommendation(items);
                var area = RectangularArea.FromMinMax(new Vector2d(re.MinValue.X.Value, re.MinValue.Y.Value), new Vector2d(re.MaxValue.X.Value, re.MaxValue.Y.Value));
                _View.ResetConversion(area, m, goNow);
            }, waitForCompletion);
        }

        public void FlipUpsideDown(bool goNow = false, bool waitForCompletion = true)
        {
            Execute((m) => IViewerExtensions.Rotate180(_View, m, goNow), waitForCompletion);
        }
    }
}
