/*
 * Specializes the primitive drawing for 2D with axis types TX and TY, starting at layer 1 and
 * keeping an automatic stencil matched to the window. Joining a sync subscribes to
 * WindowSizeUpdated and sets the stencil, and each resize resets it and calls
 * OnSourceUpdatedInternally. Drawing2 fixes both axes to Real, and TimeDrawing2 uses RealTime for
 * X.
 */
using ObservatoryLib;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;


namespace ObservatoryLib
{
    public class Drawing2<TX, TY> : Drawing<Point2<TX, TY>, V2<TX, TY>> where TX : IReal<TX> where TY : IReal<TY>
    {
        public Drawing2(double pointSize = 8, double lineWidth = 2) : base(pointSize, lineWidth)
        {
            // Replaces the 0 set by the base constructor, which has already run.
            Layer = 1;
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                sync.WindowSizeUpdated += sync_WindowSizeUpdated;
                SetAutoStencil();
            }
        }

        /// <summary>
        /// The resize handler added in WasAddedToSync is removed before the base clears the sync.
        /// </summary>
        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                if (_Sync != null)
                    _Sync.WindowSizeUpdated -= sync_WindowSizeUpdated;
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
    }

    public class Drawing2 : Drawing2<Real, Real>
    {
        public Drawing2(double pointSize = 8, double lineWidth = 2) : base(pointSize, lineWidth)
        {
            
        }
    }

    public class TimeDrawing2 : Drawing2<RealTime, Real>
    {
        /// <summary>
        /// Line width is fixed at 2; only the point size can be chosen.
        /// </summary>
        public TimeDrawing2(double pointSize = 8) : base(pointSize, 2)
        {
        }
    }
}
