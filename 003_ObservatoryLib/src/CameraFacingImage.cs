/*
 * Places an image at one data-space anchor while keeping its on-screen size fixed in pixels, for
 * any point/vector pair TP/TV. Setters such as UpdateAlpha and UpdateTexCorners only queue work
 * with DoAtSync. Synchronize, under the _Baton lock, rebuilds the quad: the anchor goes to pixels,
 * is shifted by the alignment, and each corner is mapped back to data and then to scaled
 * coordinates. It then hands the source the current color conversion if that changed, and adds or
 * replaces a WorldImageSerializer in the world buffer at Layer. Because the quad depends on the
 * camera, WasAddedToSync hooks the view's CameraUpdated event and RemoveFromSync unhooks it;
 * Synchronize needs the _Sync and _PlotSync set by an earlier WasAddedToSync.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ObservatoryLib
{
    public abstract class CameraFacingImage<TP, TV> : PhysicalSyncableBase<TP, TV> where TP : IPoint<TP, TV> where TV : IV<TV>
    {
        /// <summary>
        /// Supplies the texture, the color bounds reported by ColorMinMax, and whether the image
        /// takes the plot's color scale, which picks the VAO type in Synchronize.
        /// </summary>
        protected IImageSource _Source;

        protected AlignmentType _AlignX;

        protected AlignmentType _AlignY;

        /// <summary>
        /// A new Name per instance, given to every WorldImageSerializer built in Synchronize.
        /// </summary>
        protected Name _SourceId = Name.NewName();

        /// <summary>
        /// Per-corner alpha factors sent with every serializer, in the order upper-left,
        /// lower-left, lower-right, upper-right as the four-argument UpdateAlpha sets them; all
        /// start at 1.
        /// </summary>
        private float[] _Alpha = new float[] { 1, 1, 1, 1 };

        /// <summary>
        /// Starts true so the first Synchronize passes the color conversion to a color-scaled
        /// source; OnColorConversionUpdated sets it again.
        /// </summary>
        protected bool _NeedsColorUpdate = true;

        public TV Location { get; private set; }

        public Vector2d SizeInPixels { get; private set; }

        public int Layer { get; protected set; }

        public CameraFacingImage(IImageSource source, TV location, Vector2d sizeInPixels, AlignmentType alignX = AlignmentType.Low, AlignmentType alignY = AlignmentType.Low)
            : base("camerafacingimage3")
        {
            _Source = source;
            Location = location;
            SizeInPixels = sizeInPixels;
            _AlignX = alignX;
            _AlignY = alignY;
            // Default texture mapping, kept until UpdateTexCorners replaces it.
            TexCorners = new FourCorners(0,1,1,0);
        }

        #region Sync

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                sync.View.CameraUpdated += OnSourceUpdatedInternally;
            }
        }

        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                // _Sync is null when the image was never added or was already removed, so there is
                // no handler to detach.
                if (_Sync != null)
                {
                    _Sync.View.CameraUpdated -= OnSourceUpdatedInternally;
                }
                base.RemoveFromSync();
            }
        }

        #endregion

        #region Update

        public FourCorners TexCorners { get; private set; }
        public void UpdateTexCorners(FourCorners corners)
        {
            DoAtSync(() => TexCorners = corners);
        }

        /// <summary>
        /// Updates the current alpha which is a scale factor of the texture value
        /// </summary>
        public void UpdateAlpha(double value)
        {
            DoAtSync(() =>
            {
                float f = (float)value;
                for (int i = 0; i < _Alpha.Length; i++)
                {
                    _Alpha[i] = f;
                }
            });
        }

        public void UpdateAlpha(double[] values)
        {
            DoAtSync(() =>
            {
                // values needs at least four entries or the loop throws IndexOutOfRangeException
                // inside the deferred action; entries past the fourth are ignored.
                for (int i = 0; i < _Alpha.Length; i++)
                {
                    _Alpha[i] = (float)values[i];
                }
            });
        }

        public void UpdateAlpha(double ul, double ll, double lr, double ur)
        {
            DoAtSync(() =>
            {
                _Alpha[0] = (float)ul;
                _Alpha[1] = (float)ll;
                _Alpha[2] = (float)lr;
                _Alpha[3] = (float)ur;
            });
        }

        #endregion

        #region Sync

        public override void Synchronize()
        {
            lock (_Baton)
            {
                // The frame is rebuilt on every call because it depends on the current camera and
                // pixel mapping, not only on Location.
                var frame = GetFrameScaled();
                MaybeUpdateColorConversion();
                var im2 = new WorldImageSerializer(_SourceId, _Source.Texture, frame, Actions.PickNames.Auto(0), Stencil, TexCorners, _Source.RespondsToColorScale ? VaoType.WorldValueImage : VaoType.WorldImage, _Alpha, IsVisible);
                // Keyed by SyncableOwnerId, so each call replaces this image's earlier entry
                // instead of adding another.
                _Sync.BufferSet.World.AddOrUpdateItem(SyncableOwnerId, im2, Layer);
                base.Synchronize();
            }
        }

        /// <summary>
        /// The bounds are the single point Location, because the image's extent is set in pixels
        /// rather than data units; a hidden image returns null here and in ColorMinMax.
        /// </summary>
        public override Bounds<TV> DataMinMax()
        {
            if (!IsVisible)
            {
                return null;
            }
            return new Bounds<TV>(Location, Location);
        }

        public override Bounds<IColor> ColorMinMax()
        {
            if (!IsVisible)
            {
                return null;
            }
            return _Source.ColorBounds;
        }

        #endregion

        protected void MaybeUpdateColorConversion()
        {
            // Only sources that respond to the color scale get the conversion; for other sources
            // the flag simply stays set.
            if (_NeedsColorUpdate && _Source.RespondsToColorScale)
            {
                _Source.SetColorConversion(_Sync.ColorConversion);
                _NeedsColorUpdate = false;
            }
        }

        protected override void OnColorConversionUpdated()
        {
            _NeedsColorUpdate = true;
            base.OnColorConversionUpdated();
        }

        /// <summary>
        /// Example with Location at pixel (100, 50), size (20, 10) and both alignments Center: loc
        /// becomes (90, 45) and the corners are (90, 55), (110, 55), (110, 45), (90, 45). Low
        /// leaves loc at the anchor, High shifts by the whole size, and Stretch is treated as
        /// Center.
        /// </summary>
        protected RectangleFrame<V3<Real, Real, Real>> GetFrameScaled()
        {
            var cam = _Sync.View.Camera;

            Vector2d loc = _PlotSync.ToPixels(Location);
            Vector2d sizeX = new Vector2d(SizeInPixels.X, 0);
            Vector2d sizeY = new Vector2d(0, SizeInPixels.Y);

            if (_AlignX == AlignmentType.Center || _AlignX == AlignmentType.Stretch)
            {
                loc -= sizeX / 2;
            }
            else if (_AlignX == AlignmentType.High)
            {
                loc -= sizeX;
            }
            
            if (_AlignY == AlignmentType.Center || _AlignY == AlignmentType.Stretch)
            {
                loc -= sizeY / 2;
            }
            else if (_AlignY == AlignmentType.High)
            {
                loc -= sizeY;
            }
            
            // Corners in order lower-left, lower-right, upper-right, upper-left relative to the
            // shifted anchor; pixel y grows downward, so the lower corners are at loc + sizeY.
            var frame = new List<Vector2d> { loc + sizeY, loc + SizeInPixels, loc + sizeX, loc };
            // Each pixel corner is mapped back to data coordinates and then to the view's scaled
            // coordinates.
            var result = frame.Select(i => _PlotSync.ToDataCoords(i)).Select(i => _PlotSync.View.Converter.ToScaledCoords(i)).ToList();
            return new RectangleFrame<V3<Real, Real, Real>>(result.Select(i => new V3<Real, Real, Real>(i.X, i.Y, i.Z)).ToList());
        }

        
    }
}
