/*
 * Places an image on a 2D plot inside a four-corner frame given in data coordinates; PlotImage2 is
 * the Real, Real form built from corner vectors. On joining a sync it routes nearest-basis, camera
 * and window-size changes to OnSourceUpdatedInternally and sets an automatic stencil, and
 * RemoveFromSync detaches all three handlers. ToGlCoords places each 2D point on the axes of the
 * camera's right and up vectors before the view's converter maps it to GL space.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;


namespace ObservatoryLib
{
    public class PlotImage2 : PlotImage2<Real, Real>
    {
        /// <summary>
        /// Corners come in the order lower-left, lower-right, upper-right, upper-left and are
        /// converted with ToV2.
        /// </summary>
        public PlotImage2(IImageSource source, Vector2d lowerLeft, Vector2d lowerRight, Vector2d upperRight, Vector2d upperLeft, Name name = null)
            : base(source, new RectangleFrame<V2<Real, Real>>(lowerLeft.ToV2(), lowerRight.ToV2(), upperRight.ToV2(), upperLeft.ToV2()), name, "plotimage2")
        {

        }
    }

    public class PlotImage2<TX, TY> : PlottableImage<Point2<TX, TY>, V2<TX, TY>> where TX : IReal<TX>
                                                                                   where TY : IReal<TY>
    {
        public void SetLayer(int layer)
        {
            // Zero and negative values throw before anything is queued; the constructor starts the
            // layer at 1.
            if (layer <= 0)
            {
                throw new ArgumentOutOfRangeException("layer", "layer must be > 0");
            }
            DoAtSync(() => Layer = layer);
        }

        public PlotImage2(IImageSource source, RectangleFrame<V2<TX, TY>> frame, Name name = null, string humanName = "plotimage2")
            : base(source, frame, name, humanName)
        {
            Layer = 1;
        }
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                sync.View.NearestBasisUpdated += OnSourceUpdatedInternally;
                sync.View.CameraUpdated += OnSourceUpdatedInternally;
                sync.WindowSizeUpdated += sync_WindowSizeUpdated;
                SetAutoStencil();
            }
        }

        #region Sync

        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                if (_Sync != null)
                {
                    _Sync.View.NearestBasisUpdated -= OnSourceUpdatedInternally;
                    _Sync.View.CameraUpdated -= OnSourceUpdatedInternally;
                    _Sync.WindowSizeUpdated -= sync_WindowSizeUpdated;
                }
                base.RemoveFromSync();
            }
        }

        void sync_WindowSizeUpdated(ObservatoryLib.Drawing.Size arg1, RectangularArea arg2)
        {
            lock (_Baton)
            {
                SetAutoStencil();
                OnSourceUpdatedInternally();
            }
        }
        #endregion

        protected override Vector3d ToGlCoords(V2<TX, TY> v)
        {
            // X and Y are placed on the axes that ToAxis derives from the camera's right and up
            // vectors, so the result changes with the camera.
            Vector3d c = DimHelpers.ToVector3d(new Vector2d(v.X.Value, v.Y.Value), _Sync.View.Camera.Right.ToAxis(), _Sync.View.Camera.Up.ToAxis());
            return _PlotSync.View.Converter.ToGlCoords(c);
        }
    }
}
