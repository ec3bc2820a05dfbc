/*
 * Presents a 3D camera controller as a 2D viewer by mapping 2D X and Y onto the right and up axes
 * of a signed axis basis and routing every view operation to one wrapped VantageController3d. Area
 * conversions go through ToStandardVolume and To3d on the way in and To2d on the way out, so
 * callers only ever see the two in-plane components. Camera, conversion and volume events raised
 * by the wrapped controller are re-raised from this object, with camera and conversion changes
 * also re-checking the viewable volume first. The wrapped controller's own interactions are
 * switched off, and BackgroundInteractions supplies this class's mouse and keyboard actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;
using ObservatoryLib.Forms;

namespace ObservatoryLib {
    /// <summary>
    /// Sits in the syncable tree with the wrapped 3D controller as its child, so ZoomToArea can
    /// defer work through DoAtSync.
    /// </summary>
    public class ViewingManager2d : SyncableTreeBase<ISyncableChild>, IViewer2d{
        /// <summary>
        /// Owns all camera, tween, conversion and locking state; this class keeps only the basis
        /// and the interaction flag itself.
        /// </summary>
        VantageController3d _Viewer;

        /// <summary>
        /// Tween manager and lock come straight from the wrapped controller, so locking Lock here
        /// uses the same NamedLock the controller exposes.
        /// </summary>
        public TweenManager Tween { get => _Viewer._Tween; }
        public NamedLock Lock { get => _Viewer.Lock; }
        public bool IsComplete() => _Viewer.IsComplete();

        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers does not
        /// throw on null.
        /// </summary>
        public event Action VolumeChaseComplete = delegate { };
        void OnVolumeChaseComplete() => VolumeChaseComplete();

        public void Rotate(Func<Matrix3, Matrix3> getDestination, IResetWaiter waiter, bool goNow) => _Viewer.Rotate(getDestination, waiter, goNow);

        public event Action NearestBasisUpdated = delegate { };
        public void OnNearestBasisUpdated() => NearestBasisUpdated();

        public event Action CameraUpdated = delegate { };
        /// <summary>
        /// Forwards the camera change, then raises VisibleVolumeUpdated only when
        /// DetermineViewableVolume reports true.
        /// </summary>
        public void OnCameraUpdated() {
            CameraUpdated();
            if (DetermineViewableVolume()) {
                OnViewableVolumeUpdated();
            }
        }
        public event Action ConversionUpdated = delegate { };
        /// <summary>
        /// Same pattern as OnCameraUpdated: a conversion change also re-checks the viewable volume
        /// before signalling it.
        /// </summary>
        public void OnConversionUpdated() {
            ConversionUpdated();
            if (DetermineViewableVolume()) {
                OnViewableVolumeUpdated();
            }
        }
        public event Action VisibleVolumeUpdated = delegate { };
        public void OnViewableVolumeUpdated() => VisibleVolumeUpdated();

        /// <summary>
        /// Fixes which 3D axes stand for 2D X (right) and Y (up); PosAxis is the depth axis.
        /// </summary>
        SignedAxisBasis _Basis;

        /// <summary>
        /// Once set by DisableAllInteractions, BackgroundInteractions returns an empty list.
        /// </summary>
        bool _DisableAllInteractions = false;

        /// <summary>
        /// The starting data area is turned into a 3D solid with ToStandardVolume before it reaches
        /// the controller.
        /// </summary>
        public ViewingManager2d(NamedLock lockObject, RectangularArea dataArea, SignedAxisBasis basis, int width, int height) : base(null) {
            _Basis = basis; 
            _Viewer = new VantageController3d(lockObject, ToStandardVolume(dataArea, basis), false, true, width, height, ControlMode3d.Standard);
            // Every controller event is re-raised through this object's handlers, so subscribers
            // attach here and never to the controller.
            _Viewer.NearestBasisUpdated += OnNearestBasisUpdated;
            _Viewer.CameraUpdated += OnCameraUpdated;
            _Viewer.ConversionUpdated += OnConversionUpdated;
            _Viewer.VisibleVolumeUpdated += OnViewableVolumeUpdated;
            // Turns off the controller's own interactions, leaving BackgroundInteractions as the
            // source of user actions.
            _Viewer.DisableAllInteractions();

            // Registers the controller as a tree child so it takes part in the tree's syncing.
            AddChildToTree(_Viewer);
            _Viewer.VolumeChaseComplete += OnVolumeChaseComplete;
        }

        static void W(string s) { }

        /// <summary>
        /// Operates on the data coordinates. Resets the bounds xy data.
        /// 
        /// This is a way to set and re-scale the visible data area on the screen after operations that would edit that area. Pan and zoom will change the visible area and scale. This will set it again.
        /// </summary>
        public void ResetConversion(RectangularArea bounds, IResetWaiter waiter, bool goImmediately = false) {
            W("Resetting bounds to: " + bounds + " with goImmediately = " + goImmediately);
            // The 2D bounds are lifted to a 3D solid with the stored basis before the wrapped
            // controller rescales to them.
            _Viewer.ResetConversion(ToStandardVolume(bounds, _Basis), waiter, goImmediately);
        }

        /// <summary>
        /// Each 2D conversion lifts the point with To3d, converts in 3D, then drops the depth
        /// component with To2d.
        /// </summary>
        public Vector2d ToDataCoords(Vector2d gl) => To2d(_Viewer.ToDataCoords(To3d(gl)));
        public Vector2d ToGlCoords(Vector2d gl) => To2d(_Viewer.ToGlCoords(To3d(gl)));
        public Vector2d ToGlCoords(Vector3d gl) => To2d(_Viewer.ToGlCoords(gl));
        public Vector2d GetPixel(Vector3d data) => _Viewer.GetPixel(data);
        public Vector2d GetPixel(Vector2d data) => GetPixel(To3d(data));
        public void PanRelativePixels(double horizontal, double vertical) => _Viewer.PanRelativePixels(horizontal, vertical);
        /// <summary>
        /// Work runs inside DoAtSync, so the zoom may happen at the tree's next sync and not on
        /// this call.
        /// </summary>
        public void ZoomToArea(RectangularArea area, IResetWaiter waiter, bool goImmediately = false) {
            DoAtSync(() => {
                var vv = _Viewer.VisibleVolumeDataTarget();

                // The requested area becomes a 3D solid with the same depth rule as the
                // constructor's starting volume.
                var targBase = ToStandardVolume(area, _Basis);

                var baseRatio = DimHelpers.GetComponent(vv.SideLengths, _Basis.PosAxis) / DimHelpers.GetComponent(vv.SideLengths, _Basis.RightAxis);
                // Only axes flagged true in ScaleEqualAxes are passed in, so equal-scale
                // constraints adjust the target solid against the current GL visible volume before
                // the zoom runs.
                var newBase = VantageController3d.MakeAxesEqualSolid(_Viewer.ScaleEqualAxes.ToDictionary().Where(i => i.Value).Select(i => i.Key).ToList(), targBase, VisibleVolumeGl());
                _Viewer.ExecuteComplexZoomToViewDataInVisibleVolume(newBase, goImmediately, waiter);
            }, null ,true);
        }
        /// <summary>
        /// Zooms back to the controller's reset volume, flattened to 2D through ResetAreaData.
        /// </summary>
        public void Reset(IResetWaiter waiter, bool goImmediately = false) {
            ZoomToArea(ResetAreaData, waiter, goImmediately);
        }
        /// <summary>
        /// Builds a solid whose X and Y span the area on the right and up axes and whose depth is
        /// centred on the conversion centre's Z, reaching the area's width either side. Example:
        /// area (0,0) to (10,4) with centre Z = c gives depth c-10 to c+10.
        /// </summary>
        public static RectangularSolid ToStandardVolume(RectangularArea area, SignedAxisBasis basis) {
            D3 xAxis = basis.RightAxis,
                yAxis = basis.UpAxis,
                zAxis = basis.PosAxis;
            Vector3d arMin = area.Min.ToVector3d(xAxis, yAxis),
                         arMax = area.Max.ToVector3d(xAxis, yAxis);
            var subjectValue = CoordinateConverter.ConversionCenterGl.Z;
            var area_side = arMax.GetComponent(xAxis) - arMin.GetComponent(xAxis);
            arMin = arMin.SetComponent(zAxis, subjectValue - area_side);
            arMax = arMax.SetComponent(zAxis, subjectValue + area_side);
            return RectangularSolid.FromMinMax(arMin, arMax);
        }
        /// <summary>
        /// Min and max are read under Lock so both corners come from the same visible volume; the
        /// depth component is discarded.
        /// </summary>
        public RectangularArea VisibleAreaData() {
            lock (Lock) {
                RectangularSolid volumeData = VisibleVolumeData();
                Vector2d min2d = To2d(volumeData.Min);
                Vector2d max2d = To2d(volumeData.Max);
                return RectangularArea.FromMinMax(min2d, max2d);
            }
        }
        /// <summary>
        /// Same projection as VisibleAreaData, but from the volume in GL coordinates.
        /// </summary>
        public RectangularArea VisibleAreaGl() {
            lock (Lock) {
                RectangularSolid volumeData = VisibleVolumeGl();
                Vector2d min2d = To2d(volumeData.Min);
                Vector2d max2d = To2d(volumeData.Max);
                return RectangularArea.FromMinMax(min2d, max2d);
            }
        }
        /// <summary>
        /// Flattens the controller's reset volume to 2D under Lock; Reset zooms to this area.
        /// </summary>
        public RectangularArea ResetAreaData {
            get {
                lock (Lock) {
                    RectangularSolid volumeData = _Viewer.ResetVolume;
                    Vector2d min2d = To2d(volumeData.Min);
                    Vector2d max2d = To2d(volumeData.Max);
                    return RectangularArea.FromMinMax(min2d, max2d);
                }
            }
        }
        /// <summary>
        /// A non-null D2 always gives GetCoord a value, so .Value is safe here unless GetSignedAxis
        /// throws for a coordinate other than X or Y.
        /// </summary>
        public void SetMin(D2 coord, double value, IResetWaiter waiter, bool goImmediately = false) => _Viewer.SetMin(GetCoord(coord).Value, value, waiter, goImmediately);
        public void SetMax(D2 coord, double value, IResetWaiter waiter, bool goImmediately = false) => _Viewer.SetMax(GetCoord(coord).Value, value, waiter, goImmediately);
        public void SetMinMax(D2 coord, double min, double max, IResetWaiter waiter, bool goImm = false) => _Viewer.SetMinMax(GetCoord(coord).Value, min, max, waiter, goImm);
        /// <summary>
        /// When turning equality on, the camera's current right and up axes are passed as the axes
        /// to hold equal; otherwise the call lists no axes.
        /// </summary>
        public void SetAxesEqual(bool equal, IResetWaiter waiter, bool goNow = false) {
            if (equal) {
                _Viewer.SetAxesEqual(waiter, goNow, Camera.Right.ToAxis(), Camera.Up.ToAxis());
            }else {
                _Viewer.SetAxesEqual(waiter, goNow);
            }
        }

        public void LookAt(Vector2d position, IResetWaiter waiter, bool goNow) => _Viewer.LookAt(To3d(position), waiter, goNow);

        /// <summary>
        /// Maps only D2.X and D2.Y; any other value throws.
        /// </summary>
        SignedAxis GetSignedAxis(D2 coord) {
            if (coord == D2.X) {
                return _Basis.right;
            }else if(coord == D2.Y) {
                return _Basis.up;
            }
            throw new Exception("Cannot produce Signed Axis for that coordinate...");
        }

        /// <summary>
        /// A null coordinate maps to null, letting Zoom forward a null axis to the controller
        /// unchanged.
        /// </summary>
        D3? GetCoord(D2? coord) {
            if (coord.HasValue) {
                return GetSignedAxis(coord.Value).ToAxis();
            }
            return null;
        }

        /// <summary>
        /// The 2D X goes on the basis right axis and Y on the up axis; the third component is left
        /// at whatever ToVector3d supplies.
        /// </summary>
        public Vector3d To3d(Vector2d v) => v.ToVector3d(_Basis.right.ToAxis(), _Basis.up.ToAxis());
        public Vector2d To2d(Vector3d v) => v.GetComponents(_Basis.right.ToAxis(), _Basis.up.ToAxis());

        public void Resize(Size size, RectangularArea screenArea = null) => _Viewer.Resize(size, screenArea);
        public void Render(IRenderer renderer) => _Viewer.Render(renderer);

        public CameraState Camera { get => _Viewer.Camera; }
        public bool DetermineViewableVolume() => _Viewer.DetermineViewableVolume();
        public RectangularSolid VisibleVolumeGl() => _Viewer.VisibleVolumeGl();
        public RectangularSolid VisibleVolumeData() => _Viewer.VisibleVolumeData();
        public void SetAxisSizeFactor(Vector2d factor) => _Viewer.SetAxisSizeFactor(factor);
        /// <summary>
        /// Scales the camera's screen area per axis by the free view fraction and the axis size
        /// factor, keeping its centre. Example: an 800x600 screen area with fraction (0.9, 0.8) and
        /// factor (1, 1) gives 720x480 around the same centre.
        /// </summary>
        public RectangularArea PixelArea() {
            var beginningArea = Camera.ScreenArea;

            var width = beginningArea.SideLengths.X * _Viewer.ViewSizeFractionFree.X * _Viewer.AxisSizeFactor.X;
            var height = beginningArea.SideLengths.Y * _Viewer.ViewSizeFractionFree.Y * _Viewer.AxisSizeFactor.Y;

            return new RectangularArea(beginningArea.Center, new Vector2d(width, height));
        }

        /// <summary>
        /// Each corner of the screen window is unprojected onto the plane through the camera
        /// subject and normal to the view direction, then converted to data coordinates.
        /// </summary>
        public void ZoomToSelection(RectangleF window, IResetWaiter waiter, bool goNow) {
            var subjectPlane = new Plane3(Camera.Direction, Camera.Subject);

            var data3d = new List<Vector2d>() {
                new Vector2d(window.Left, window.Top),
                new Vector2d(window.Left, window.Bottom),
                new Vector2d(window.Right, window.Top),
                new Vector2d(window.Right, window.Bottom),
            }.Select(i => _Viewer.ToDataCoords(Camera.UnProjectOntoPlane(i, subjectPlane))).ToList();

            var Right = _Basis.RightAxis; var Up = _Basis.UpAxis;

            // The bounding box of the four unprojected corners on the right and up axes forms the
            // target. Example: right values 2, 2, 5, 5 and up values 1, 3, 1, 3 give the rectangle
            // (2,1) to (5,3).
            var max_R = data3d.Select(i => i.GetComponent(Right)).Max();
            var min_R = data3d.Select(i => i.GetComponent(Right)).Min();
            var max_U = data3d.Select(i => i.GetComponent(Up)).Max();
            var min_U = data3d.Select(i => i.GetComponent(Up)).Min();


            var bounds = VisibleVolumeData();

            var len_R = bounds.Max.GetComponent(Right) - bounds.Min.GetComponent(Right);
            var len_U = bounds.Max.GetComponent(Up) - bounds.Min.GetComponent(Up);

            var ratio_R = (max_R - min_R) / len_R;
            var ratio_U = (max_U - min_U) / len_U;

            // The right-axis extent becomes 2D X and the up-axis extent 2D Y, matching To2d's
            // ordering.
            var rect = RectangularArea.FromMinMax(new Vector2d(0, 0).SetComponent(D2.X, min_R).SetComponent(D2.Y, min_U), new Vector2d(0, 0).SetComponent(D2.X, max_R).SetComponent(D2.Y, max_U));
            ZoomToArea(rect, waiter, goNow);
        }
        /// <summary>
        /// True only when both the right and up axes are flagged equal; read under Lock.
        /// </summary>
        public bool AllAxesEqual { get { lock (Lock) { return _Viewer.ScaleEqualAxes[_Basis.RightAxis] && _Viewer.ScaleEqualAxes[_Basis.UpAxis]; } } }

        /// <summary>
        /// A drag target, if any, is mapped to its 3D axis so panning can be limited to that axis;
        /// without one, null is passed.
        /// </summary>
        public void Pan(bool isFine, MouseDragDataD2 mouse) => _Viewer.Pan(isFine, new MouseDragDataD3(mouse, mouse.Target.HasValue ? GetSignedAxis(mouse.Target.Value).ToAxis() : (D3?)null));
        public void Zoom(bool isFine, MouseDragDataD2 mouse) => _Viewer.Zoom(isFine, new MouseDragDataD3(mouse, null));
        /// <summary>
        /// Both flags zoom all axes, one flag zooms just that axis, and neither flag does nothing.
        /// </summary>
        public void Zoom(bool isUp, bool zoomx, bool zoomy) {
            if (zoomx && zoomy) {
                _Viewer.Zoom(isUp);
            } else if (zoomx) {
                _Viewer.Zoom(isUp, GetCoord(D2.X).Value);
            } else if (zoomy) {
                _Viewer.Zoom(isUp, GetCoord(D2.Y).Value);
            }
        }

        public void Zoom(double factor, IResetWaiter waiter, bool goNow) => _Viewer.Zoom(factor, waiter, goNow);
        /// <summary>
        /// A null axis passes through GetCoord as null.
        /// </summary>
        public void Zoom(double factor, D2? axis, IResetWaiter waiter, bool goNow) => _Viewer.Zoom(factor, GetCoord(axis), waiter, goNow);

        public void TransitionToFillViewableVolumeSingleAxis(D2 axis, IResetWaiter waiter, bool goNow) => _Viewer.ResetSingleAxis(GetCoord(axis).Value, waiter, goNow);
        /// <summary>
        /// With an axis, only that axis is reset; without one, the whole view returns to the reset
        /// area.
        /// </summary>
        public void Reset(D2? axis, IResetWaiter waiter, bool goNow) {
            if (axis.HasValue) {
                TransitionToFillViewableVolumeSingleAxis(axis.Value, waiter, goNow);
            } else {
                Reset(waiter, goNow);
            }
        }
        public void ResetConversionSingleAxis(D2 axis, double dataMin, double dataMax, IResetWaiter waiter, bool goNow) => _Viewer.ResetConversionSingleAxis(GetCoord(axis).Value, dataMin, dataMax, waiter, goNow);

        public IConverter3d Converter { get => _Viewer.Converter; }
        public void DisableAllInteractions() {
            _DisableAllInteractions = true;
            _Viewer.DisableAllInteractions();
        }
        /// <summary>
        /// Builds a fresh list on each call, so callers can change it freely.
        /// </summary>
        public List<UserActionBase> BackgroundInteractions() {
            var ret = new List<UserActionBase>();

            if(_DisableAllInteractions) {
                return ret; // This is done to ensure the object is not interactive.
            }

            // Double-click with nothing held resets with no waiter and without going immediately.
            ret.Add(new UserAction(new ActivationPrecondition(true, HoldingState.Empty()), "Reset zoom and panning.", () => Reset(null, false), InputEventType.MouseDoubleClick, MenuItemInfo.ResetView()));
            ret.Add(new UserActionMouseDrag(new ActivationPrecondition(true, HoldingState.LeftClickAndKeys()), "Pan the data", (p) => Pan(false, new MouseDragDataD2(p)), MenuItemInfo.Pan()));
            // Holding left control with the left drag chooses fine panning over the plain drag
            // above.
            ret.Add(new UserActionMouseDrag(new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.LControlKey)), "Pan the data with fine precision", (p) => Pan(true, new MouseDragDataD2(p)), MenuItemInfo.PanFine()));
            // The rotate, flip and mirror key actions call RotateRight, RotateLeft, Rotate180 and
            // Rotate180LeftRight on this object with no waiter.
            ret.Add(new UserAction(new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.LControlKey, Keys.R)), "Rotate the camera 90 degrees to the right.", () => this.RotateRight(null, false), InputEventType.KeyPress, MenuItemInfo.RotateCameraRight()));
            ret.Add(new UserAction(new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.LControlKey, Keys.L)), "Rotate the camera 90 degrees to the left.", () => this.RotateLeft(null, false), InputEventType.KeyPress, MenuItemInfo.RotateCameraLeft()));
            ret.Add(new UserAction(new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.LControlKey, Keys.F)), "Rotate camera to flip upside down", () => this.Rotate180(null, false), InputEventType.KeyPress, MenuItemInfo.FlipUpDown()));
            ret.Add(new UserAction(new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.LControlKey, Keys.M)), "Rotate camera to flip left-right (Mirror)", () => this.Rotate180LeftRight(null, false), InputEventType.KeyPress, MenuItemInfo.FlipLeftRight()));
            // Toggles by reading AllAxesEqual, so if only one axis is equal the toggle turns
            // equality on.
            ret.Add(new UserAction(new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.LControlKey, Keys.E)), "Toggles Axis Scale Equality", () => SetAxesEqual(!AllAxesEqual, null), InputEventType.KeyPress, MenuItemInfo.AxesEqual()));
            // Dragging with Z held zooms; adding Control switches to fine zoom.
            ret.Add(new UserActionMouseDrag(new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.Z)), "Zoom in or out", (d) => Zoom(false, new MouseDragDataD2(d.Data())), MenuItemInfo.ZoomBig()));
            ret.Add(new UserActionMouseDrag(new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(new Keys[] { Keys.Control, Keys.Z })), "Zoom in or out with fine precision", (d) => Zoom(true, new MouseDragDataD2(d.Data())), MenuItemInfo.ZoomFine()));
            // The wheel zooms in for a positive delta and out otherwise, with or without the left
            // button held, and both of these actions are hidden from the menu.
            ret.Add(new UserActionMouse(new ActivationPrecondition(true, HoldingState.KeysOnly()), "Zoom in or out.", (b) => this.Zoom(b.Delta > 0, null, null, true), InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            ret.Add(new UserActionMouse(new ActivationPrecondition(true, HoldingState.LeftClickAndKeys()), "Zoom in or out.", (b) => this.Zoom(b.Delta > 0, null, null, true), InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            // These two are built with a false first precondition flag and any holding state, and
            // carry the Zoom in and Zoom out menu entries.
            ret.Add(new UserAction(new ActivationPrecondition(false, HoldingState.Any()), "Zoom in", () => this.Zoom(true, null, null, true), InputEventType.Wheel, MenuItemInfo.ZoomIn()));
            ret.Add(new UserAction(new ActivationPrecondition(false, HoldingState.Any()), "Zoom out", () => this.Zoom(false, null, null, true), InputEventType.Wheel, MenuItemInfo.ZoomOut()));
            return ret;
        }

        /// <summary>
        /// One value, AllAxesEqual, is reported for both X and Y.
        /// </summary>
        public CoordSet<D2, bool> AxesHeldEqual() {
            var all = AllAxesEqual;
            return new D2Set<bool>(all, all);
        }

        public void SetAxisSizeFactor(double value) => _Viewer.SetAxisSizeFactor(value);
    }
}
