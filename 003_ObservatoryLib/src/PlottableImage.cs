/*
 * Draws an image source as a textured quad at a fixed rectangular frame in world space, and maps
 * mouse clicks on it back to source pixels. Settings changed through the Update methods and
 * EnableDisableInteractions are applied inside DoAtSync. Synchronize, under _Baton, projects the
 * frame corners into scaled GL coordinates along the camera's nearest basis, pushes the color
 * conversion to the source when needed, and adds or updates a WorldImageSerializer in the world
 * buffer set. When the source's texture object changes, the previous buffer item is released
 * before the new one is added.
 */
using System;
using System.Linq;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public abstract class PlottableImage<TP, TV> : PhysicalSyncableBase<TP, TV> where TP : IPoint<TP, TV>
        where TV : IV<TV>
    {
        protected IImageSource _Source;
        protected RectangleFrame<TV> _Frame;
        
        private IRenderTexture _LastTexture;
        protected abstract Vector3d ToGlCoords(TV v);

        public int Layer { get; protected set; }
        public PickId ClickId { get; protected set; }

        protected Name _SourceId = Name.NewName();

        /// <summary>
        /// Per-corner alpha in the order upper-left, lower-left, lower-right, upper-right, as
        /// written by the four-value UpdateAlpha.
        /// </summary>
        private float[] _Alpha = new float[] { 1, 1, 1, 1 };
        protected bool _NeedsColorUpdate = true;

        public PlottableImage(IImageSource source, RectangleFrame<TV> frame, Name name = null, string humanName = "plottableimage") : base(humanName)
        {
            if(source == null)
            {
                throw new Exception("Image source in plottable cannot be null");
            }

            if(frame == null)
            {
                throw new Exception("Frame in plottable image cannot be null");
            }

            _Source = source;
            _Frame = frame;

            // A non-null name makes the image pickable by registering it with the pick names;
            // otherwise clicks use PickId.Miss.
            if(name != null)
            {
                ClickId = new PickId(name);
                Actions.PickNames.AddManual(ClickId.Name);
            }
            else
            {
                ClickId = PickId.Miss;
            }
            
            Actions.Click += Actions_Click;
            TexCorners = new FourCorners(0, 1, 1, 0);
        }

        public event Action<Vector2d> ClickedAtPixel;
        private void Actions_Click(MouseEventIdArgs obj)
        {
            // Casts a ray through the clicked pixel and intersects it with the plane spanned by
            // the frame's left and bottom edges.
            var ray = _Sync.View.Camera.UnprojectRay(_Sync.View.Camera.WindowPixelToScreenPixel(new Vector2d(obj.X, obj.Y)));
            var lowerLeft = ToGlCoords(_Frame.lowerLeft);
            var upperLeft = ToGlCoords(_Frame.upperLeft);
            var lowerRight = ToGlCoords(_Frame.lowerRight);
            var plane = new Plane3((upperLeft - lowerLeft).Cross(lowerRight - lowerLeft).Unitize(), lowerLeft);
            var contact = plane.Intersect(ray);
            var rightLength = (lowerRight - lowerLeft).Length;
            var upLength = (upperLeft - lowerLeft).Length;
            var rightComponent = (lowerRight - lowerLeft).Unitize();
            var upComponent = (upperLeft - lowerLeft).Unitize();
            // Projecting onto each edge and dividing by that edge's length gives fractions along
            // the frame; clicks off the frame give values outside 0 to 1, which are not clamped.
            var rightComponentOfContact = (contact - lowerLeft).Dot(rightComponent) / rightLength;
            var upComponentOfContact = (contact - lowerLeft).Dot(upComponent) / upLength;
            // The vertical fraction is flipped so pixel rows count from the top: with a 200 by 100
            // source, a hit halfway right and a quarter up gives (100, 75).
            var dims = new Vector2d(rightComponentOfContact * _Source.Width, (1 - upComponentOfContact) * _Source.Height);
            if(ClickedAtPixel != null)
            {
                ClickedAtPixel(dims);
            }
        }

        public void EnableDisableInteractions(Name name)
        {
            DoAtSync(() => {
                // The old pick name is unregistered first, so only the current name stays in the
                // pick list; PickId.Miss is never registered.
                if(ClickId.Name != PickId.Miss.Name)
                {
                    Actions.PickNames.RemoveManual(ClickId.Name);
                }

                if(name == null)
                {
                    ClickId = PickId.Miss;
                }
                else
                {
                    ClickId = new PickId(name);
                    Actions.PickNames.AddManual(name);
                }
            });
        }

        public void UpdateSource(IImageSource source)
        {
            DoAtSync(() => 
            {
                _Source = source;
                // Flags the color conversion so it is applied to the new source on the next
                // Synchronize.
                _NeedsColorUpdate = true;
            });            
        }

        protected RectangleFrame<V3<Real,Real,Real>> GetFrame(Func<TV, Vector3> toGlv, CameraState camera)
        {
            return new RectangleFrame<V3<Real, Real, Real>>(
                _Frame.Corners.Select(i => {
                    var proj = toGlv(i);
                    var xyz = camera.NearestBasis;
                    var axisV = new Vector3d(proj.X, proj.Y, proj.Z);
                    // Each corner keeps only its components along the camera's nearest right and
                    // up axes, plus the projected Z.
                    var x = DimHelpers.GetComponent(axisV, xyz.right.ToAxis());
                    var y = DimHelpers.GetComponent(axisV, xyz.up.ToAxis());
                    return new V3<Real, Real, Real>(x, y, proj.Z);
                }).ToList());
        }

        public FourCorners TexCorners { get; private set; }

        public void UpdateTexCorners(FourCorners corners)
        {
            DoAtSync(() => {
                TexCorners = corners;
            });            
        }

        public void UpdateAlpha(double value)
        {
            DoAtSync(() => {
                var value2 = (float)value;
                for(int i = 0; i< _Alpha.Length; i++)
                {
                    _Alpha[i] = value2;
                }
            });            
        }

        public void UpdateAlpha(double[] values)
        {
            DoAtSync(() => {
                for (int i = 0; i < _Alpha.Length; i++)
                {
                    // Reads exactly four entries, one per corner, in the same order as _Alpha.
                    _Alpha[i] = (float)values[i];
                }
            });
        }

        public void UpdateAlpha(double ul, double ll, double lr, double ur)
        {
            DoAtSync(() => {
                _Alpha[0] = (float)ul;
                _Alpha[1] = (float)ll;
                _Alpha[2] = (float)lr;
                _Alpha[3] = (float)ur;
            });
        }

        private void W(string s) { }

        public override void Synchronize()
        {
            lock(_Baton)
            {
                base.Synchronize();
                W("Synchronizing with basis: " + _PlotSync.View.Camera.NearestBasis.ToString());
                var gl = GetFrame(_PlotSync.ToScaled, _PlotSync.View.Camera);
                W("FrameGl is: " + gl);
                MaybeUpdateColorConversion();
                var img = new WorldImageSerializer(_SourceId, _Source.Texture,
                    gl, ClickId, Stencil, TexCorners,
                    _Source.RespondsToColorScale ? VaoType.WorldValueImage : VaoType.WorldImage,
                    _Alpha,
                    IsVisible);

                // Skipped on the first pass, when _LastTexture is null; after that, a different
                // texture object releases the buffer item under _SourceId before the image is
                // re-added.
                if (!ReferenceEquals(_LastTexture, _Source.Texture) && _LastTexture != null)
                {
                    _Sync.BufferSet.World.ReleaseItem(_SourceId);
                }

                _Sync.BufferSet.World.AddOrUpdateItem(SyncableOwnerId, img, Layer);
                _LastTexture = _Source.Texture;
            }
        }

        public override Bounds<TV> DataMinMax()
        {
            // Hidden images report null instead of bounds.
            if(!IsVisible)
            {
                return null;
            }
            return new Bounds<TV>(_Frame.Corners.ComponentWiseMin(), _Frame.Corners.ComponentWiseMax());
        }

        private void MaybeUpdateColorConversion()
        {
            // The flag stays set while the source ignores color scale, so a later source that does
            // respond still receives the conversion.
            if (_NeedsColorUpdate && _Source.RespondsToColorScale)
            {
                _Source.SetColorConversion(_Sync.ColorConversion);
                _NeedsColorUpdate = false;
            }
        }

        protected override void OnColorConversionUpdated()
        {
            // Only marks the conversion as pending; it reaches the source during the next
            // Synchronize.
            _NeedsColorUpdate = true;
            base.OnColorConversionUpdated();
        }

        public override Bounds<IColor> ColorMinMax()
        {
            if(!IsVisible)
            {
                return null;
            }
            return _Source.ColorBounds;
        }
    }
}
