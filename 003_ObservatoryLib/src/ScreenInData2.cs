namespace ObservatoryLib
{
    /// <summary>
    /// A screen element pinned to a point of a 2-D plot, clipped to the plot's display area like
    /// the plot's own items (TextAccessor2d's data-anchored labels).
    /// </summary>
    public class ScreenInData2<TX, TY> : ScreenInData<Point2<TX, TY>, V2<TX, TY>> where TX : IReal<TX> where TY : IReal<TY>
    {
        public ScreenInData2(ScreenBase content, V2<TX, TY> location, AlignmentType x, AlignmentType y, Vector2d? pixelOffset = null)
            : base(content, location, x, y, pixelOffset)
        {
        }

        /// <summary>
        /// The clip is set on joining and again on every resize.
        /// </summary>
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                SetAutoStencil();
            }
        }

        protected override void OnWindowSizeUpdated()
        {
            SetAutoStencil();
        }
    }
}
