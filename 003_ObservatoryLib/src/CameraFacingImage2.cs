/*
 * Specializes the camera-facing image for 2D points with axis types TX and TY, adding a layer
 * setter that accepts only positive values and a stencil that follows the window. On joining a
 * sync it subscribes to WindowSizeUpdated and sets the automatic stencil. Each resize recomputes
 * the stencil and calls OnSourceUpdatedInternally, and RemoveFromSync detaches the handler before
 * the base clears the sync.
 */
using ObservatoryLib;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;


namespace ObservatoryLib
{
    public class CameraFacingImage2<TX, TY> : CameraFacingImage<Point2<TX, TY>, V2<TX, TY>> where TX : IReal<TX>
                                                                                             where TY : IReal<TY>
    {
        public void SetLayer(int layer)
        {
            // Zero and negative values throw at once, before anything is queued; a valid value is
            // applied later through DoAtSync.
            if (layer <= 0)
            {
                throw new ArgumentOutOfRangeException("layer", "layer must be > 0");
            }
            DoAtSync(() => Layer = layer);
        }

        public CameraFacingImage2(IImageSource source, V2<TX, TY> location, Vector2d sizeInPixels, AlignmentType alignX = AlignmentType.Low, AlignmentType alignY = AlignmentType.Low)
            : base(source, location, sizeInPixels, alignX, alignY)
        {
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
}
