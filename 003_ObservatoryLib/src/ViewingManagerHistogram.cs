/*
 * A histogram viewer that wraps one ViewingManager2d. It forwards most viewing, conversion and
 * rendering calls to it and re-raises its five events. Before forwarding, the methods that change
 * the view keep the Y axis at or above zero. Zooming from the view pins the bottom at 0; SetMin,
 * SetMax, SetMinMax and ZoomToArea keep min Y at least 0 and max Y at least 1; LookAt moves only
 * X; a Y drag stretches the view instead of panning. BackgroundInteractions supplies the mouse and
 * wheel actions that call these methods.
 */
using System;
using System.Collections.Generic;
using ObservatoryLib;
using ObservatoryLib.Diagnostics;
using ObservatoryLib.Forms;
using ObservatoryLib.ScrollExtensions;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public class ViewingManagerHistogram : SyncableTreeBase<ISyncableChild>, IViewer2d, IViewer
    {
        #region Fields

        /// <summary>
        /// Created in the constructor and never replaced; all conversions, camera state and
        /// rendering come from it.
        /// </summary>
        private ViewingManager2d Viewer;

        #endregion

        #region Viewer features

        public void Rotate(Func<Matrix3, Matrix3> getDestination, IResetWaiter waiter, bool goNow) =>
            Viewer.Rotate(getDestination, waiter, goNow);

        public bool IsComplete() => Viewer.IsComplete();

        public event Action VolumeChaseComplete;
        /// <summary>
        /// Subscribed to the inner viewer's event in the constructor, like the public On... methods
        /// below.
        /// </summary>
        private void OnVolumeChaseComplete() => VolumeChaseComplete?.Invoke();

        public NamedLock Lock => Viewer.Lock;

        public event Action NearestBasisUpdated;
        public void OnNearestBasisUpdated() => NearestBasisUpdated?.Invoke();

        public event Action CameraUpdated;
        public void OnCameraUpdated() => CameraUpdated?.Invoke();

        public event Action ConversionUpdated;
        public void OnConversionUpdated() => ConversionUpdated?.Invoke();

        public event Action VisibleVolumeUpdated;
        public void OnViewableVolumeUpdated() => VisibleVolumeUpdated?.Invoke();

        #endregion

        #region Constructors

        /// <summary>
        /// Create a viewing manager
        /// </summary>
        /// <param name="lockObject">
        /// The common lock object that the clients use so that every step where they read or change things is
        /// atmomic.
        /// </param>
        /// <param name="dataArea">The area of what we are viewing, in data coordinates.</param>
        /// <param name="basis">
        /// Preferred axes to view as east west, north south, height
        /// </param>
        /// <param name="width">Width of our viewing window. Only used at start.</param>
        /// <param name="height">Height of our viewing window. Only used at start.</param>
        public ViewingManagerHistogram(NamedLock lockObject, RectangularArea dataArea, SignedAxisBasis basis,
            int width, int height) : base(null)
        {
            Viewer = new ViewingManager2d(lockObject, dataArea, basis, width, height);
            // Input reaches the inner viewer through the actions from BackgroundInteractions,
            // whose handlers apply the histogram's Y limits before forwarding.
            Viewer.DisableAllInteractions();
            AddChildToTree(Viewer, -1);
            // Forwards the inner viewer's events to this object's subscribers; the handlers are
            // attached only after the viewer is created and added to the tree.
            Viewer.NearestBasisUpdated += OnNearestBasisUpdated;
            Viewer.CameraUpdated += OnCameraUpdated;
            Viewer.ConversionUpdated += OnConversionUpdated;
            Viewer.VisibleVolumeUpdated += OnViewableVolumeUpdated;
            Viewer.VolumeChaseComplete += OnVolumeChaseComplete;
        }

        public void ResetConversion(RectangularArea bounds, IResetWaiter waiter, bool goImmediately = false) =>
            Viewer.ResetConversion(bounds, waiter, goImmediately);

        public void ResetConversionSingleAxis(D2 axis,
            double dataMin, double dataMax, IResetWaiter waiter, bool goNow) =>
            Viewer.ResetConversionSingleAxis(axis, dataMin, dataMax, waiter, goNow);

        /// <returns>Vector in data units</returns>
        public Vector2d ToDataCoords(Vector2d gl) => Viewer.ToDataCoords(gl);

        /// <returns>Vector in gl units</returns>
        public Vector2d ToGlCoords(Vector2d gl) => Viewer.ToGlCoords(gl);

        /// <returns>Vector in gl units</returns>
        public Vector2d ToGlCoords(Vector3d gl) => Viewer.ToGlCoords(gl);

        public Vector2d GetPixel(Vector3d data) => Viewer.GetPixel(data);

        public Vector2d GetPixel(Vector2d data) => Viewer.GetPixel(data);

        #endregion

        #region Interactions

        /// <summary>
        /// A drag aimed at Y becomes a vertical stretch. Any other target is set to X before the
        /// inner Pan is called.
        /// </summary>
        public void Pan(bool isFine, MouseDragDataD2 mouse) { if (mouse.Target == D2.Y) StretchY(mouse, isFine); else { mouse.Target = D2.X; Viewer.Pan(isFine, mouse); } }
        /// <summary>
        /// Reference point for the next stretch step; null makes the next drag event start from its
        /// own position.
        /// </summary>
        private Vector2d? _LastMouseStretch; // If not set, gets set
        private bool _LastStretchFine; // If changes we reset
        public void StretchY(MouseDragData mouse, bool isFine)
        {
            lock (_Baton)
            {
                // Sets the reference again when a drag starts, when precision changes, or after a
                // zoom drag cleared it, so the first step has no jump.
                if (mouse.IsResetting || _LastStretchFine != isFine || !_LastMouseStretch.HasValue)
                {
                    _LastMouseStretch = mouse.IsResetting ? mouse.Start : mouse.Current;
                    _LastStretchFine = isFine;
                }
                // Exponential scaling: coarse mode turns a 100-unit vertical move into exp(0.4) ≈
                // 1.49, fine mode into exp(0.05) ≈ 1.05.
                var factor = Math.Exp((isFine ? 0.0005 : 0.004) *
                    (mouse.Current.Y - _LastMouseStretch.Value.Y));
                Zoom(factor, false, true, null, true);
                // Each event scales from the last one, not from the drag start. Clearing the zoom
                // reference makes a later zoom drag start fresh.
                _LastMouseStretch = mouse.Current;
                _LastMouseZoom = null;
            }
        }

        public void Zoom(double factor, bool zoomx, bool zoomy, IResetWaiter waiter, bool goNow)
        {
            // With neither axis chosen the view is left as it is and the waiter is not touched.
            if (!zoomx && !zoomy)
                return;
            var area = Viewer.VisibleAreaData();
            var visCenter = area.Center;
            // Scales the visible area about its center. For X 0..10, Y 0..100 and factor 2, the
            // scaled box is X -5..15, Y -50..150.
            var newArea = new RectangularArea(visCenter, area.SideLengths * factor);
            // The bottom is always 0, even if the visible area starts elsewhere. In the example,
            // zooming Y gives Y 0..150 with X unchanged, and zooming X gives X -5..15 with Y
            // 0..100.
            var min = new Vector2d(area.Min.X, 0);
            var max = area.Max;
            if (zoomx)
            {
                min.X = newArea.Min.X;
                max.X = newArea.Max.X;
            }
            if (zoomy)
            {
                // min.Y is 0
                max.Y = newArea.Max.Y;
            }
            var ra = RectangularArea.FromMinMax(min, max);
            Viewer.ZoomToArea(ra, waiter, goNow);
        }

        public void Reset(D2? axis, IResetWaiter waiter, bool goNow) =>
            Viewer.Reset(axis, waiter, goNow);

        public void Resize(Size size, RectangularArea screenArea = null) => Viewer.Resize(size, screenArea);

        public void Render(IRenderer renderer) => Viewer.Render(renderer);

        public CameraState Camera => Viewer.Camera;

        /// <summary>
        /// Determine the bounding box for the space we're able to display.
        /// </summary>
        public bool DetermineViewableVolume() => Viewer.DetermineViewableVolume();

        /// <returns>
        /// RectangularSolid represented in GL coordinates that shows
        /// what is currently visible on the window.
        /// </returns>
        public RectangularSolid VisibleVolumeGl() => Viewer.VisibleVolumeGl();

        /// <returns>
        /// RectangularSolid represented in data coordinates that shows
        /// what is currently visible on the window.
        /// </returns>
        public RectangularSolid VisibleVolumeData() => Viewer.VisibleVolumeData();

        /// <returns>Area in GL coordinates</returns>
        public RectangularArea ViewableAreaGl() => Viewer.VisibleAreaGl();

        /// <returns>Area in data coordinates</returns>
        public RectangularArea VisibleAreaData() => Viewer.VisibleAreaData();

        /// <returns>Area of pixels we are viewing. Keeps track of height and width</returns>
        public RectangularArea PixelArea() => Viewer.PixelArea();

        /// <summary>
        /// Zoom to the window represented in gl coordinates
        /// </summary>
        public void ZoomToSelection(RectangleF window, IResetWaiter waiter, bool goNow) =>
            Viewer.ZoomToSelection(window, waiter, goNow);

        /// <summary>
        /// The arguments other than waiter are ignored; the waiter, if given, is signalled at once.
        /// </summary>
        public void SetAxesEqual(bool equal, IResetWaiter waiter, bool goNow = false) =>
            waiter?.Set();

        /// <summary>
        /// Check whether all the axes are set to equal values. If so, then we should probably lock them
        /// together when they move.
        /// </summary>
        public bool AllAxesEqual => true;

        public void Reset(IResetWaiter waiter, bool goImmediately = false) => Viewer.Reset(waiter, goImmediately);

        private Vector2d? _LastMouseZoom; // If not set, gets set
        private bool _LastZoomFine; // If changes
        /// <summary>
        /// The same drag scheme as StretchY, but the factor changes only X, and this clears the
        /// stretch reference.
        /// </summary>
        public void Zoom(MouseDragData mouse, bool isFine)
        {
            lock (_Baton)
            {
                if (mouse.IsResetting || _LastZoomFine != isFine || !_LastMouseZoom.HasValue)
                {
                    _LastMouseZoom = mouse.IsResetting ? mouse.Start : mouse.Current;
                    _LastZoomFine = isFine;
                }
                var factor = Math.Exp((isFine ? 0.0005 : 0.004) *
                    (mouse.Current.Y - _LastMouseZoom.Value.Y));
                Zoom(factor, true, false, null, true);
                _LastMouseZoom = mouse.Current;
                _LastMouseStretch = null;
            }
        }

        public void Zoom(double factor, IResetWaiter waiter, bool goNow) => Zoom(factor, true, true, waiter, goNow);
        /// <param name="inward">Zoom inward (if true) or outward (if false)</param>
        public void Zoom(bool inward, bool isFine, D2? axis, IResetWaiter waiter, bool goNow)
        {
            // Inward divides, so a coarse wheel step scales the visible area by 1/1.1 ≈ 0.91 and
            // an outward step by 1.1.
            var factor = isFine ? 1.01 : 1.1;
            if (inward)
                factor = 1 / factor;
            Zoom(factor, axis, waiter, goNow);
        }
        /// <summary>
        /// Exactly one axis is zoomed: Y only when D2.Y is given, X when axis is null or X.
        /// </summary>
        public void Zoom(double factor, D2? axis, IResetWaiter waiter, bool goNow)
        {
            // Get the corresponding axis
            var zoomX = true;
            var zoomY = false;
            if (axis.HasValue && axis.Value == D2.Y)
            {
                zoomX = false;
                zoomY = true;
            }
            Zoom(factor, zoomX, zoomY, waiter, goNow);
        }

        public void SetMin(D2 axis, double min, IResetWaiter waiter, bool goImmediately = false)
        {
            // A Y minimum below zero is raised to 0.
            if (axis == D2.Y)
                min = Math.Max(min, 0);
            Viewer.SetMin(axis, min, waiter, goImmediately);
        }
        public void SetMax(D2 axis, double max, IResetWaiter waiter, bool goImmediately = false)
        {
            // A Y maximum below 1 is raised to 1, so SetMinMax(Y, -3, 0.2) gives 0..1.
            if (axis == D2.Y)
                max = Math.Max(max, 1);
            Viewer.SetMax(axis, max, waiter, goImmediately);
        }
        public void SetMinMax(D2 axis, double min, double max, IResetWaiter waiter, bool goImmediately = false)
        {
            if (axis == D2.Y)
            {
                min = Math.Max(min, 0);
                max = Math.Max(max, 1);
            }
            Viewer.SetMinMax(axis, min, max, waiter, goImmediately);
        }

        public void LookAt(Vector2d data, IResetWaiter waiter, bool goNow)
        {
            // Keep the same y center and change x center to be the same as what they asked for.
            var vis = Viewer.VisibleAreaData();
            // Keeps the current vertical center and moves only the horizontal one.
            var data1 = new Vector2d(data.X, vis.Center.Y);
            Viewer.LookAt(data1, waiter, goNow);
        }

        public void ZoomToArea(RectangularArea area, IResetWaiter waiter, bool goImmediately = false)
        {
            // Applies the same Y limits as SetMinMax: a requested Y range of -5..0.5 becomes 0..1,
            // while X is kept as given.
            area = RectangularArea.FromMinMax(
                new Vector2d(area.Min.X, Math.Max(0, area.Min.Y)),
                new Vector2d(area.Max.X, Math.Max(1, area.Max.Y)));
            Viewer.ZoomToArea(area, waiter, goImmediately);
        }

        public IConverter3d Converter => Viewer.Converter;

        /// <summary>
        /// Double-click resets, left drag pans (LControlKey for fine), drag with Z zooms X from the
        /// vertical motion (with Control for fine), and the wheel zooms X in steps.
        /// </summary>
        public List<UserActionBase> BackgroundInteractions()
        {
            var actions = new List<UserActionBase>();
            actions.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.Empty()),
                "Reset zoom and panning.", () => Reset((IResetWaiter)null, false),
                InputEventType.MouseDoubleClick, MenuItemInfo.ResetView()));
            actions.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys()),
                "Pan the data",
                mouse => Pan(false, new MouseDragDataD2(mouse)), menuInfo: MenuItemInfo.Pan()));
            actions.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.LControlKey)),
                "Pan the data with fine precision",
                mouse => Pan(true, new MouseDragDataD2(mouse)), menuInfo: MenuItemInfo.PanFine()));
            actions.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.Z)),
                "Zoom in or out",
                mouse => Zoom(mouse.Data(), false), menuInfo: MenuItemInfo.ZoomBig()));
            actions.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.Control, Keys.Z)),
                "Zoom in or out with fine precision",
                mouse => Zoom(mouse.Data(), true), menuInfo: MenuItemInfo.ZoomFine()));
            // A positive wheel delta zooms inward; the null axis makes Zoom change X only.
            actions.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.KeysMatterMouseDoesnt()),
                "Zoom in or out.",
                (p) => Zoom(p.Delta > 0, false, null, null, true),
                    InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            actions.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.KeysMatterMouseDoesnt(Keys.ControlKey)),
                "Zoom in or out with fine precision",
                (p) => Zoom(p.Delta > 0, true, null, null, true),
                    InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            return actions;
        }

        /// <summary>
        /// Reports neither axis as held equal.
        /// </summary>
        public CoordSet<D2, bool> AxesHeldEqual() => new D2Set<bool>(false, false);

        public void SetAxisSizeFactor(double value) => Viewer.SetAxisSizeFactor(value);

        public void SetAxisSizeFactor(Vector2d value) => Viewer.SetAxisSizeFactor(value);

        public Vector3d To3d(Vector2d v) => Viewer.To3d(v);
        public Vector2d To2d(Vector3d v) => Viewer.To2d(v);

        #endregion
    }

}
