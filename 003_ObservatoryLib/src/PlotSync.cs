/*
 * Plot syncs for 2D and 3D data that keep a CameraMan informed of physical items and turn its
 * recommended bounds into the viewer's coordinate conversion. Registering passes an item to the
 * CameraMan after base registration, and unregistering removes it first. When
 * RecommendationUpdated fires, the recommended min and max points become a rectangle or box for
 * the viewer's ResetConversion. The 2D form also reapplies the recommendation when the viewer's
 * nearest basis changes, and places 2D values on that basis' right and up axes.
 */
using System;
using ObservatoryLib.Drawing;
using BytePackage;

namespace ObservatoryLib
{
    public abstract class PlotSync<TP, TV> : PlotSyncBase, IPlotSync<TP, TV>
        where TP : class, IPoint<TP, TV>
        where TV : IV<TV>
    {
        public CameraMan<TV> CameraMan;

        abstract protected void _CameraMan_RecommendationUpdated(IResetWaiter waiter);

        public PlotSync(NamedLock baton, IViewer viewer, IColorViewManager colors, Action<UserActionBase> registerBackground, Size size, CameraMan<TV> camera)
        : base(baton, viewer, colors, registerBackground, size)
        {
            this.CameraMan = camera;
            // The recommendation handler is attached only once the first frame syncs, so CameraMan
            // updates before then leave the conversion alone.
            FirstFrameSync += () =>
            {
                this.CameraMan.RecommendationUpdated += _CameraMan_RecommendationUpdated;
            };
        }
        public abstract Vector3 ToScaled(TV data);
        public abstract Vector2d ToPixels(TV data);
        public override void RegisterSyncable(ISyncable item)
        {
            base.RegisterSyncable(item);
            if (item is IPhysicalSyncable<TV>) this.CameraMan.OnItemAdded(item as IPhysicalSyncable<TV>);
        }
        public override void UnregisterSyncable(ISyncable item)
        {
            // The CameraMan drops the item while it is still registered, the reverse of the order
            // in RegisterSyncable.
            if (item is IPhysicalSyncable<TV>) this.CameraMan.OnItemRemoved(item as IPhysicalSyncable<TV>);
            base.UnregisterSyncable(item);
        }
    }

    public class PlotSync3<TX, TY, TZ> : PlotSync<Point3<TX, TY, TZ>, V3<TX, TY, TZ>>
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
    {
        protected IViewer3d _Viewer3d => View as IViewer3d;

        public PlotSync3(NamedLock baton, IViewer viewer, IColorViewManager colors, Action<UserActionBase> registerBackground, Size size, CameraMan3<TX, TY, TZ> camera)
        : base(baton, viewer, colors, registerBackground, size, camera) { }

        protected override void _CameraMan_RecommendationUpdated(IResetWaiter waiter)
        {
            var recommendation = this.CameraMan.GetRecommendation(false);
            var ruleOfCube = RectangularSolid.FromMinMax(recommendation.MinValue.Point, recommendation.MaxValue.Point);
            // Reset is true only before any frame has completed, which lets the viewer treat the
            // first conversion apart from later ones.
            var reset = this.CompletedFrames == 0;
            _Viewer3d.ResetConversion(ruleOfCube, waiter, reset);
        }
        public override Vector3 ToScaled(V3<TX, TY, TZ> data) => View.Converter.ToScaledCoordsF(data.GetNumericValue());
        public override Vector2d ToPixels(V3<TX, TY, TZ> data) => View.ToPixels(data.GetNumericValue());

    }

    public class PlotSync2<TX, TY> : PlotSync<Point2<TX, TY>, V2<TX, TY>>
        where TX : struct, IReal<TX>
        where TY : struct, IReal<TY>
    {
        protected IViewer2d _Viewer2d => View as IViewer2d;
        public CameraMan2<TX, TY> CameraMan2 => CameraMan as CameraMan2<TX, TY>;

        public PlotSync2(NamedLock baton, IViewer2d viewer, IColorViewManager colors, Action<UserActionBase> registerBackground, Size size, CameraMan<V2<TX, TY>> camera)
        : base(baton, viewer, colors, registerBackground, size, camera)
        {
            // A new nearest basis changes which axes are right and up, so the recommendation is
            // applied again, with no waiter.
            _Viewer2d.NearestBasisUpdated += () =>
            {
                _CameraMan_RecommendationUpdated(null);
            };
        }

        protected override void _CameraMan_RecommendationUpdated(IResetWaiter waiter)
        {
            var recommendation = this.CameraMan.GetRecommendation(false);
            var ruleOfThumb = RectangularArea.FromMinMax(recommendation.MinValue.Point, recommendation.MaxValue.Point);
            var reset = this.CompletedFrames == 0;
            _Viewer2d.ResetConversion(ruleOfThumb, waiter, reset);
        }


        public override Vector3 ToScaled(V2<TX, TY> data) { return View.Converter.ToScaledCoordsF(To3d(data)); }
        public override Vector2d ToPixels(V2<TX, TY> data) { return View.Camera.Project(View.Converter.ToGlCoords(To3d(data))); }
        public override RectangularArea GetWindowArea(WindowAreaType type = WindowAreaType.VizOnly)
        {
            // Only DisplayVolume is handled here: it is the viewer's pixel area scaled to this
            // sync's size, and other types get the base result.
            if (type == WindowAreaType.DisplayVolume) return _Viewer2d.PixelArea().ScaleTo(_Size);
            return base.GetWindowArea(type);
        }

        private Vector3d To3d(V2<TX, TY> v)
        {
            // Example: with right = X, up = Z and depth = Y, the value (3, 7) becomes (3, 0, 7);
            // the depth component is always 0.0.
            var basisAxis = Camera.NearestBasis;
            var right = basisAxis.RightAxis;
            var up = basisAxis.UpAxis;
            var deeper = basisAxis.PosAxis;
            var nearestAxisValue = 0.0;

            return DimHelpers.SetComponent(DimHelpers.ToVector3d(v.GetNumericValue(), right, up), deeper, nearestAxisValue);
        }
    }

}
