namespace ObservatoryLib
{
    /// <summary>
    /// A screen element (a label, say) pinned to a data point: on every sync after the camera or
    /// the window changed, the point is projected to window pixels, nudged by the pixel offset,
    /// and the element is placed there by its alignment (Low puts its left or top edge on the
    /// point, High its right or bottom edge, Center its middle). The element keeps its pixel size
    /// and does not count toward the data range.
    /// </summary>
    public abstract class ScreenInData<TP, TV> : PhysicalSyncableBase<TP, TV> where TP : IPoint<TP, TV> where TV : IV<TV>
    {
        /// <summary>
        /// Holds the element; it lays the element out over the window when this item serializes.
        /// </summary>
        private readonly ScreenPlatform _Platform = new ScreenPlatform("screenindata");
        private readonly ScreenBase _Content;
        private readonly TV _Location;
        private readonly AlignmentType _AlignX;
        private readonly AlignmentType _AlignY;
        private readonly Vector2d _PixelOffset;

        protected ScreenInData(ScreenBase content, TV location, AlignmentType x, AlignmentType y, Vector2d? pixelOffset)
            : base("screenindata")
        {
            _Content = content;
            _Location = location;
            _AlignX = x;
            _AlignY = y;
            _PixelOffset = pixelOffset ?? new Vector2d(0, 0);
            AddChildToTree(_Platform);
            // Off screen until the first sync projects the data point.
            _Platform.PlaceChild(content, Placement.OffScreen());
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                // A camera move or a new window size moves the data point on screen.
                sync.View.CameraUpdated += OnSourceUpdatedInternally;
                sync.WindowSizeUpdated += Sync_WindowSizeUpdated;
            }
        }

        /// <summary>
        /// Unsubscribes before the base clears the sync.
        /// </summary>
        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                if (_Sync != null)
                {
                    _Sync.View.CameraUpdated -= OnSourceUpdatedInternally;
                    _Sync.WindowSizeUpdated -= Sync_WindowSizeUpdated;
                }
                base.RemoveFromSync();
            }
        }

        private void Sync_WindowSizeUpdated(Drawing.Size size, RectangularArea screenArea)
        {
            lock (_Baton)
            {
                OnWindowSizeUpdated();
                OnSourceUpdatedInternally();
            }
        }

        /// <summary>
        /// Called under the lock when the window size changed, before the element is placed again.
        /// </summary>
        protected virtual void OnWindowSizeUpdated()
        {
        }

        /// <summary>
        /// Places the element at the projected point, then syncs the platform, which applies the
        /// placement (and the clip) in the same pass.
        /// </summary>
        public override void Synchronize()
        {
            lock (_Baton)
            {
                if (_Sync != null)
                {
                    var pixel = _PlotSync.ToPixels(_Location) + _PixelOffset;
                    _Platform.UpdatePlacement(_Content, Placement.Literal(pixel, _AlignX, _AlignY));
                    // Unchanged clips cost nothing: the platform ignores an equal stencil.
                    _Platform.SetStencil(Stencil);
                }
                base.Synchronize();
            }
        }

        /// <summary>
        /// Null: a pinned element never widens the data range.
        /// </summary>
        public override Bounds<TV> DataMinMax()
        {
            return null;
        }
    }
}
