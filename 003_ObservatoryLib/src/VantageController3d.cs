/*
 * Keeps a 3D camera and a data-to-GL coordinate mapping in step, so that a chosen box of data
 * fills a chosen part of the screen. Commands run through DoAtSync; most of them build a target
 * data box from the volume chaser's current target and pass it to
 * ExecuteComplexZoomToViewDataInVisibleVolume. Each Synchronize then moves the volume chaser, the
 * camera orientation and the projection tweens toward their goals. Every intermediate volume from
 * the chaser goes to VolumeChaserUpdated, which remaps the converter and raises the update events.
 * Mouse drags share anchor fields, and each gesture clears the other gestures' anchors so that
 * switching gestures starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;
using ObservatoryLib.Forms;
using Size = ObservatoryLib.Drawing.Size;

namespace ObservatoryLib
{
    /// <summary>
    /// A syncable tree node named "VIEW" that serves as the IViewer3d, owning the camera, the
    /// converter and the animators for both.
    /// </summary>
    public class VantageController3d : SyncableTreeBase<ISyncableChild>, IViewer3d
    {
        /// <summary>
        /// Fixed at construction; BackgroundInteractions uses it to pick which set of mouse and key
        /// bindings to return.
        /// </summary>
        public readonly ControlMode3d ControlMode;


        /// <summary>
        /// Cube-mode fractions of the smaller field-of-view span; SetProjectionType tweens
        /// ViewSizeFractionCube between the perspective value and the orthographic one.
        /// </summary>
        private const double ViewSizeFractionCubePerspective = 0.5;
        private const double ViewSizeFractionCubeOrtho = 0.65f;
        /// <summary>
        /// Multiplies the GL visible volume's extents; in cube mode only the X component is used,
        /// for all three sides.
        /// </summary>
        public Vector2d AxisSizeFactor = new Vector2d(1, 1);
        /// <summary>
        /// Starts at the perspective fraction whatever isOrtho is, and only the tween in
        /// SetProjectionType changes it.
        /// </summary>
        private double ViewSizeFractionCube = ViewSizeFractionCubePerspective;
        /// <summary>
        /// In free (non-cube) mode, the share of the field of view's width and height that the
        /// visible volume covers.
        /// </summary>
        public Vector2d ViewSizeFractionFree = new Vector2d(0.8, 0.8);

        // Converts volume to visible volume
        private TwoStepLinearConverter3d _Conversion;

        // Animates camera at a fixed rate toward a target
        // Each camera update just transitions to the next point on the interpolation path between that particular source and destination
        public TweenManager _Tween;

        private SyncActionToken _VolumeSyncToken = new SyncActionToken("VolumeSync");

        private SyncActionToken _RotationToken = new SyncActionToken(null);
        /// <summary>
        /// When true, VisibleVolumeGl returns a cube sized from the more constrained field-of-view
        /// direction instead of a box that follows the screen's aspect.
        /// </summary>
        public bool ForceSubjectCube;

        /// <summary>
        /// Backing field for Lock; it is also handed to the tween manager and the converter.
        /// </summary>
        private NamedLock _Lock;

        // Animates volume at a fixed rate toward a target.
        private VolumeChaser _VolumeChaser;


        // In data coordinates.
        private RectangularSolid _ViewableVolume;

        // Remember this value from the last mouse movement.
        private Vector2d? _InitMouseRot;
        /// <summary>
        /// The orientation captured when a rotate drag is anchored; each drag frame rotates
        /// relative to this matrix, not to the previous frame.
        /// </summary>
        private Matrix3 _InitRotMat;
        /// <summary>
        /// The fine flag at anchor time; toggling fine in the middle of a drag re-anchors so that
        /// the rotation speed does not jump.
        /// </summary>
        private bool _RotWasFine;
        /// <summary>
        /// The mouse position used for the previous pan step; pan is incremental, so this moves
        /// forward every frame.
        /// </summary>
        private Vector2d? _LastMousePan;
        private D3? _PanTarget;
        private bool _PanWasFine;


        // For zoom, the only information we need is the last mouse pos, and whether the zoom is the same was last time zoom was pressed
        // zoom is the same as the last keypress if it zooms in the same direction and is the same pressure
        private Vector2d? _LastMouseZoom;
        /// <summary>
        /// The fine flag of the last zoom step; a change re-anchors the zoom so that the two scales
        /// never mix within one delta.
        /// </summary>
        private bool _LastZoomFine;

        /// <summary>
        /// Once set, it stays set in this class, and BackgroundInteractions then returns an empty
        /// list.
        /// </summary>
        private bool _DisableAllInteractions;
        /// <summary>
        /// Reference box for globe rotation speed; GlobeRotate divides the target's X length by
        /// this box's X length.
        /// </summary>
        public RectangularSolid GlobeVolumeData = RectangularSolid.UnitCube();
        /// <summary>
        /// The axis that RotateAndPreserveUp keeps upright during globe rotation.
        /// </summary>
        public Vector3d GlobeUpAxis = Vector3d.UnitY;

        /// <summary>
        /// The chaser and the converter both start from dataVolume. The camera must be sized before
        /// the last line, because VisibleVolumeGl reads the camera's field of view at the subject.
        /// </summary>
        public VantageController3d(NamedLock lockObject, RectangularSolid dataVolume, bool forceCube, bool isOrtho, int width, int height,
            ControlMode3d mode = ControlMode3d.Standard) : base(null)
        {
            ResetVolume = dataVolume;
            ControlMode = mode;
            ScaleEqualAxes = new D3Set<bool>();
            SyncableName = "VIEW";
            Lock = lockObject;
            _Tween = new TweenManager(lockObject, false);
            _VolumeChaser = new VolumeChaser(dataVolume, VolumeChaserUpdated);
            ForceSubjectCube = forceCube;
            Camera = new CameraState(isOrtho, new Size(width, height), () => { });
            // Aims the camera at the centre of the converter's GL range, so that the mapped data
            // is centred on screen.
            Camera.Subject = CoordinateConverter.ConversionCenterGl;
            // These handlers forward camera changes as this object's own events and recompute the
            // viewable data volume.
            Camera.NearestBasisUpdated += OnNearestBasisUpdated;
            Camera.Updated += OnCameraUpdated;
            _Conversion = new TwoStepLinearConverter3d(dataVolume.Min, dataVolume.Max, lockObject);
            // Sizes the viewport again through Resize instead of relying only on the size given to
            // the CameraState constructor.
            Camera.Resize(new Size(width, height));
            // PreserveRelativeScale returns its input unchanged unless at least two axes are
            // flagged equal, so this maps the given data volume onto the visible GL volume.
            _Conversion.MapToRange(PreserveRelativeScale(dataVolume), VisibleVolumeGl());
        }

        /// <summary>
        /// Exposes the same converter that VolumeChaserUpdated remaps, so values read from it
        /// change while a volume animation runs.
        /// </summary>
        public IConverter3d Converter => _Conversion;

        // READ HERE FOR TRANSITION TIPS
        // ALWAYS operate on the camera parameters.
        // Don't operate directly on the conversion parameters and don't call ResetConversion() in these functions
        // for the same reason that the chaser type classes exist.
        // They all animate from the camera parameters to the options above.

        private static void W(string s)
        {
        }

        public NamedLock Lock
        {
            get { return _Lock; }
            private set { _Lock = value; }
        }
        /// <summary>
        /// Set once in the constructor; the orientation chaser and the projection tweens on it are
        /// advanced in Synchronize.
        /// </summary>
        public CameraState Camera { get; private set; }
        /// <summary>
        /// The box that Reset returns to; ResetConversion and ResetConversionSingleAxis replace it.
        /// </summary>
        public RectangularSolid ResetVolume { get; private set; }
        /// <summary>
        /// Per-axis flags for equal data-per-GL-unit scaling; SetAxesEqual replaces the whole set,
        /// and nothing takes effect with fewer than two flags set.
        /// </summary>
        public D3Set<bool> ScaleEqualAxes { get; set; }


        /// <summary>
        /// Lists the flagged axes in dictionary order; PreserveRelativeScale and MakeAxesEqualSolid
        /// act only when this list has two or more entries.
        /// </summary>
        public List<D3> WhereScaleEqual()
        {
            return ScaleEqualAxes.ToDictionary().Where(i => i.Value).Select(i => i.Key).ToList();
        }

        #region axis equal and sizes

        public void SetAxisSizeFactor(double value)
        {
            SetAxisSizeFactor(new Vector2d(value, value));
        }

        /// <summary>
        /// The assignment runs at sync time; the resize is then queued on the display queue from a
        /// separate task, which blocks on QueueAndWait until m.Set() is called after _Sync.Resize.
        /// </summary>
        public void SetAxisSizeFactor(Vector2d value)
        {
            DoAtSync(() =>
            {
                AxisSizeFactor = value;
                PlatformInjectionFactory.TaskRun(() =>
                {
                    _Sync.DisplayQueue.QueueAndWait(m =>
                    {
                        _Sync.Resize(Camera.ViewPort);
                        m.Set();
                    });
                });
            });
        }

        /// <summary>
        /// True only when every axis flag is set; the Ctrl+E toggle uses this to choose between
        /// clearing and setting all three.
        /// </summary>
        public bool AllAxesEqual
        {
            get { return ScaleEqualAxes.All(i => i); }
        }

        #endregion

        #region observations about how the camera is pointing related to volume

        /// <summary>
        /// The data axes nearest to the camera's right, up and viewing directions; VisibleVolumeGl,
        /// ZoomToSelection and SetSpatialFieldOfView place extents along these.
        /// </summary>
        public D3 Right => Camera.NearestBasis.right.ToAxis();
        public D3 Up => Camera.NearestBasis.up.ToAxis();
        public D3 Pos => Camera.NearestBasis.pos.ToAxis();


        #endregion

        #region checking status

        /// <summary>
        /// A status that reflects everything which can run asynchronously
        /// </summary>
        /// <returns></returns>
        public bool IsComplete()
        {
            // Covers only pending sync work and the volume animation; camera orientation and
            // projection tweens are not checked here.
            return !IsOutOfSync && _VolumeChaser.IsComplete();
        }


        /// <summary>
        /// Holding _Baton keeps commands from changing targets mid-step. Advancing the volume
        /// chaser calls VolumeChaserUpdated, which remaps the converter before orientation and
        /// tweens move.
        /// </summary>
        public override void Synchronize()
        {
            lock (_Baton)
            {
                base.Synchronize();
                if (!_VolumeChaser.IsComplete())
                    _VolumeChaser.TryAdvanceTowardTarget();
                if (!Camera.Orientation.IsComplete()) Camera.Orientation.TryAdvanceTowardTarget();
                _Tween.Synchronize();
            }
        }

        #endregion

        #region View4d interface

        #region Conversion

        /// <summary>
        /// Stores the data-space visible volume and reports whether it differs from the stored one;
        /// the event handlers raise VisibleVolumeUpdated only on a change.
        /// </summary>
        public bool DetermineViewableVolume()
        {
            var vv = VisibleVolumeData();
            // True when the volume changed.
            var changed = !vv.IsEqual(_ViewableVolume);
            _ViewableVolume = vv;
            return changed;
        }

        /// <summary>
        ///     Notifies the converter that the viewport, etc. are changing
        /// </summary>
        public void Resize(Size size, RectangularArea screenArea = null)
        {
            // After the viewport changes, the chaser target is refitted against the new GL volume
            // so that flagged axes keep equal scale under a new aspect ratio; the true flag
            // applies it without animation.
            DoAtSync(() =>
            {
                Camera.Resize(size, screenArea);
                var v = MakeAxesEqualSolid(WhereScaleEqual(), _VolumeChaser.Target, VisibleVolumeGl());
                _VolumeChaser.SetTarget(v, true, OnVolumeChaseComplete);
            }); // If visible volume cube is not axis aligned then the ratio is weird
        }

        #endregion

        #region View4d

        /// <summary>
        /// Raised when a volume animation started through
        /// ExecuteComplexZoomToViewDataInVisibleVolume or Resize reaches its target.
        /// </summary>
        public event Action VolumeChaseComplete;

        private void OnVolumeChaseComplete()
        {
            VolumeChaseComplete?.Invoke();
        }

        /// <summary>
        /// Hands the renderer the camera and a fresh snapshot of the conversion parameters taken at
        /// call time.
        /// </summary>
        public void Render(IRenderer renderer)
        {
            renderer.UpdateVantageState(Camera, _Conversion.GetConversionParameters());
        }

        public ConversionParameters ExposeConversionParameters()
        {
            return _Conversion.GetConversionParameters();
        }

        /// <summary>
        ///     The volume is the visible volume represented in open GL units
        ///     Y up, Z forward, X, to the right
        ///     This volume is oriented with the camera
        ///     That means that the left edge of the visible volume subtends the left edge of the image on the
        ///     screen
        ///     The right edge of the visible volume subtends the right edge of the image on the screen
        ///     The top subtends the top
        ///     The center is the center.
        ///     The "depth" of the visible volume is the depth of the unit cube when made to enclose the other 3, anchored at the
        ///     back.
        ///     This is meant to provide strict guarantees about what's on the screen, so when we think about this volume
        ///     we should only compare it to the portion of the data currently on the screen.
        ///     We only want to guarantee to always capture what's on the screen, hence the depth can vary
        /// </summary>
        /// <returns></returns>
        public RectangularSolid VisibleVolumeGl()
        {
            // Cube example: a 4 by 3 field at the subject, fraction 0.5 and AxisSizeFactor.X of 1
            // give a cube with sides of min(4,3)*0.5*1 = 1.5. Free example: the same field at 0.8
            // gives width 3.2 and height 2.4.
            var visibleRect = Camera.SpatialFieldOfViewGlAtSubject;
            var center = Camera.Subject;
            if (ForceSubjectCube)
            {
                /* In the cube mode, the entire cube needs to be covered.
                   To achieve this perfectly is tricky, and depends on the horizontal and vertical fields of view
                   We sort of fudge things a bit because if we match the span of the MORE CONSTRAINED direction,
                   then the LESS CONSTRAINED dimension will cover the other dimension. This means stuff could
                   still be coming off screen even if we are trying to prevent it. To account for this, we cut back
                   just a little bit.
                   (Hence the word Viewable because the space represents what's viewable and is nearly the entire
                   data volume in Cube mode, but we give an option to cut it close in this case). */
                var cubeLength = Math.Min(visibleRect.X, visibleRect.Y) * ViewSizeFractionCube * AxisSizeFactor.X;
                var sideLengths = new Vector3d(cubeLength, cubeLength, cubeLength);
                return new RectangularSolid(center, sideLengths);
            }
            // Free mode follows the screen's aspect: width from the horizontal span and height
            // from the vertical span, each with its own fraction and factor.
            var width = visibleRect.X * ViewSizeFractionFree.X * AxisSizeFactor.X;
            var height = visibleRect.Y * ViewSizeFractionFree.Y * AxisSizeFactor.Y;

            // Extents go onto whichever data axes lie nearest to camera right and up, and depth
            // along the viewing axis is fixed at 1.
            var lengths =
                new Vector3d(0, 0, 0)
                    .SetComponent(Right, width)
                    .SetComponent(Up, height)
                    .SetComponent(Pos, 1);
            return new RectangularSolid(center, lengths);
        }

        /// <summary>
        ///     The data volume visible on screen.
        ///     May not be a cube even when ForceSubjectCube is set.
        /// </summary>
        /// <returns></returns>
        public RectangularSolid VisibleVolumeData()
        {
            // Passes the whole GL box through the converter, so the result depends on the current
            // mapping as well as on the camera.
            return _Conversion.ToDataCoords(VisibleVolumeGl());
        }

        /// <summary>
        /// Null-aware comparison: two nulls match, one null does not, and otherwise both centre and
        /// side lengths must be equal.
        /// </summary>
        private static bool Match(RectangularSolid a, RectangularSolid b)
        {
            if (b == null && a == null) return true;
            if (a == null && b != null) return false;
            if (b == null && a != null) return false;
            if (b.Center != a.Center) return false;
            if (b.SideLengths != a.SideLengths) return false;
            return true;
        }


        /// <summary>
        /// The chaser's destination, which can differ from what is drawn while an animation is
        /// running.
        /// </summary>
        public RectangularSolid VisibleVolumeDataTarget()
        {
            return _VolumeChaser.Target;
        }

        /// <summary>
        /// Maps data to GL through the converter, then to screen pixels through the camera
        /// projection.
        /// </summary>
        public Vector2d GetPixel(Vector3d data)
        {
            return Camera.Project(_Conversion.ToGlCoords(data));
        }

        public Vector3d ToGlCoords(Vector3d data)
        {
            return _Conversion.ToGlCoords(data);
        }

        public Vector3d ToDataCoords(Vector3d gl)
        {
            return _Conversion.ToDataCoords(gl);
        }

        #endregion

        #region these commands are synchronizable

        /// <summary>
        ///     Do not use private fields or functions in here! All on queue thread!
        /// </summary>
        public void LookAt(Vector3d data, IResetWaiter waiter, bool goImmediately = false)
        {
            DoAtSync(() =>
            {
                // Keeps the target's size and only moves its centre to the requested point.
                var v = _VolumeChaser.Target;
                var rs = new RectangularSolid(data, v.SideLengths);
                ExecuteComplexZoomToViewDataInVisibleVolume(rs, goImmediately, waiter);
            });
        }

        /// <summary>
        ///     Do not use private fields or functions in here! All on queue thread!
        /// </summary>
        public void SetPosition(Vector3d data, IResetWaiter waiter, bool goImmediately = false)
        {
            DoAtSync(() =>
            {
                // The camera position is taken into data space, and its offset from the chaser's
                // current centre is kept. For example, camera at (0,0,10) and centre at (0,0,0)
                // give shift (0,0,10), so a request for (5,0,10) centres the volume at (5,0,0).
                var gl01 = Converter.ToDataCoords(Camera.Position);
                var shift = gl01 - _VolumeChaser.Current.Center;
                var rs = new RectangularSolid(data - shift, _VolumeChaser.Target.SideLengths);
                ExecuteComplexZoomToViewDataInVisibleVolume(rs, goImmediately, waiter);
            });
        }

        /// <summary>
        /// Not deferred through DoAtSync, and the waiter is signalled right after the request, not
        /// when the rotation finishes.
        /// </summary>
        public void Rotate(Func<Matrix3, Matrix3> getDest, IResetWaiter waiter, bool goNow)
        {
            Camera.Orientation.Rotate(getDest, goNow);
            waiter?.Set();
        }

        public void SetRotation(Matrix3 target, IResetWaiter waiter = null, bool goNow = false)
        {
            DoAtSync(() =>
            {
                // Unlike the Func overload, the waiter is signalled only when the orientation
                // reaches the target.
                Camera.Orientation.SetTarget(target, goNow, () => { waiter?.Set(); });
            });
        }


        public void Rotate(bool isFine, MouseDragDataD3 mouse)
        {
            DoAtSync(() =>
            {
                // Re-anchors on a new drag, on a missing anchor, or on a fine-mode change; later
                // frames measure total displacement from the anchor.
                if (mouse.IsResetting || !_InitMouseRot.HasValue || isFine != _RotWasFine)
                {
                    _InitMouseRot = mouse.Current;
                    _InitRotMat = Camera.Orientation.Current;
                    _RotWasFine = isFine;
                }

                var deltaMouse = mouse.Current - _InitMouseRot.Value;
                var rotation = -RotationFromMouse(isFine, deltaMouse);
                // Rotates the anchored matrix by the total displacement and applies it at once, so
                // the drag result depends only on where the mouse is now.
                Camera.Orientation.SetTarget(RotationChaser.RotateRelative(_InitRotMat, rotation.X, rotation.Y), true);

                // Clears the pan and zoom anchors so that switching to either gesture starts from
                // the current mouse position.
                _LastMousePan = null;
                _LastMouseZoom = null;
            });
        }

        /// <summary>
        /// A full viewport width or height maps to 540 degrees, which is 3π radians. Dragging half
        /// the width gives about 4.71 radians (270 degrees); in fine mode the 0.05 factor makes
        /// that 13.5 degrees.
        /// </summary>
        private Vector2d RotationFromMouse(bool isFine, Vector2d deltaMouse)
        {
            var xFrac = deltaMouse.X / Camera.ViewPort.Width;
            var yFrac = deltaMouse.Y / Camera.ViewPort.Height;
            var fineFactor = isFine ? 0.05f : 1f;
            return 540 * 2 * Math.PI / 360 * fineFactor * new Vector2d(xFrac, yFrac);
        }

        /// <summary>
        ///     Do not use private fields or functions in here! All on queue thread!
        ///     Queue to outside thread!
        /// </summary>
        public void PanRelativePixels(double horizontal, double vertical)
        {
            // Passes pixel offsets straight through as mouse deltas, coarse and with no axis
            // constraint.
            Pan(false, new Vector2d(horizontal, vertical), null);
        }

        /// <summary>
        ///     Sliding the mouse over top the image causes the plot to be dragged along.
        /// </summary>
        public void Pan(bool isFine, MouseDragDataD3 mouse)
        {
            DoAtSync(() =>
            {
                // On a new drag the anchor is the drag start, so the first step covers everything
                // moved since the button went down.
                if (mouse.IsResetting || !_LastMousePan.HasValue || isFine != _PanWasFine)
                {
                    _LastMousePan = mouse.IsResetting ? mouse.Start : mouse.Current;
                    _PanWasFine = isFine;
                }

                _PanTarget = mouse.Target;
                var position = mouse.Current;
                var previous = _LastMousePan.Value;
                var deltaMouse = position - previous;
                Pan(isFine, deltaMouse, mouse.Target);
                // Stores the current point so that the next frame applies only the new movement.
                _LastMousePan = mouse.Current;

                _InitMouseRot = null;
                _LastMouseZoom = null;
            });
        }

        /// <summary>
        /// A zero delta returns early; anything else is turned into a data-space shift and applied
        /// without animation.
        /// </summary>
        public void Pan(bool isFine, Vector2d deltaMouse, D3? axis)
        {
            DoAtSync(() =>
            {
                if (deltaMouse.X == 0 && deltaMouse.Y == 0) return;

                var cRight = Camera.Right;
                var cUp = Camera.Up;
                var vp = new Vector2d(Camera.ViewPort.Width, Camera.ViewPort.Height);
                // Define a dollar is a 10th of the view width
                const double dollar = .1;
                var deltaX = dollar * vp.X;
                var deltaY = dollar * vp.Y;
                var central = new Vector2d(vp.X * 0.5, vp.Y * 0.5);
                var plusX = central + new Vector2d(deltaX, 0);
                var plusY = central + new Vector2d(0, deltaY);
                // Unprojecting onto a plane through the visible volume's centre, normal to the
                // view direction, gives the scale at the data's depth, which matters under
                // perspective.
                var gp = new Plane3(Camera.Direction, VisibleVolumeGl().Center);
                var centralData = ToDataCoords(Camera.UnProjectOntoPlane(central, gp));
                var plusXData = ToDataCoords(Camera.UnProjectOntoPlane(plusX, gp));
                var plusYData = ToDataCoords(Camera.UnProjectOntoPlane(plusY, gp));
                var dollarX = (plusXData - centralData) * deltaMouse.X / deltaX;
                var dollarY = (plusYData - centralData) * deltaMouse.Y / deltaY;
                var shift = dollarX + dollarY;
                // An axis constraint keeps only the component of the shift along that axis; fine
                // mode then scales the shift to a tenth.
                var shiftAxis = !axis.HasValue ? shift : shift.ProjectOnto(axis.Value);
                if (isFine) shiftAxis *= 0.1;
                // The shift is negated because the centre must move opposite to the drag for the
                // data to follow the mouse.
                ShiftCenterData(-shiftAxis);
            });
        }

        /// <summary>
        /// Moves the chaser target's centre and keeps its size, with no animation and no waiter.
        /// </summary>
        private void ShiftCenterData(Vector3d shift)
        {
            var v = _VolumeChaser.Target;
            var u = new RectangularSolid(v.Center + shift, v.SideLengths);
            ExecuteComplexZoomToViewDataInVisibleVolume(u, true, null);
        }

        public void Zoom(bool isFine, MouseDragDataD3 mouse)
        {
            DoAtSync(() =>
            {
                if (mouse.IsResetting || _LastZoomFine != isFine || !_LastMouseZoom.HasValue)
                {
                    // On a new drag the anchor is the drag start, so the first step includes all
                    // movement since the press.
                    _LastMouseZoom = mouse.IsResetting ? mouse.Start : mouse.Current;
                    _LastZoomFine = isFine;
                }

                // Without this exponential calculation, the magnification level will change linearly with mouse movement
                // to make it snappier, it should be exponential.
                var scale = isFine ? 0.001 : 0.008;
                // An exponential keeps the steps multiplicative, so the total zoom depends only on
                // total vertical travel. 100 px coarse gives exp(0.8) ≈ 2.23, and 100 px the other
                // way gives its inverse.
                var factor = Math.Exp(scale * (mouse.Current.Y - _LastMouseZoom.Value.Y));
                // A factor above 1 enlarges the data box, so more data fills the same screen
                // space.
                Zoom(factor, null, true);
                _LastMouseZoom = mouse.Current;
                _InitMouseRot = null;
                _LastMousePan = null;
            });
        }


        /// <summary>
        ///     This is the command API that all the command interface language calls (the keyboard and UI language).
        ///     Do not use private fields or functions in here! All on queue thread!
        /// </summary>
        public void Zoom(double factor, IResetWaiter waiter, bool goNow)
        {
            // Scales every side of the target about its centre. For example, factor 0.5 halves
            // each extent, and uniform scaling keeps any equal-axis ratios.
            DoAtSync(() =>
            {
                var chaserTarget = _VolumeChaser.Target;
                var cube = new RectangularSolid(chaserTarget.Center, chaserTarget.SideLengths * factor);
                ExecuteComplexZoomToViewDataInVisibleVolume(cube, goNow, waiter);
            });
        }

        /// <summary>
        /// A given axis scales only that dimension (with equal-axis propagation); none scales all
        /// three.
        /// </summary>
        public void Zoom(double factor, D3? axis, IResetWaiter waiter, bool goNow)
        {
            if (axis.HasValue)
                ZoomOnAxis(factor, axis.Value, waiter, goNow);
            else
                Zoom(factor, waiter, goNow);
        }

        /// <summary>
        ///     This is the command API that all the command interface language calls (the keyboard and UI language).
        ///     Do not use private fields or functions in here! All on queue thread!
        /// </summary>
        public void ZoomOnAxis(double factor, D3 axis, IResetWaiter waiter, bool goNow)
        {
            DoAtSync(() =>
            {
                var chaserTarget = _VolumeChaser.Target;
                // Scales only the chosen axis. If that axis is flagged, PreserveRelativeScale
                // applies the same ratio to every flagged axis, so with X and Y flagged, zooming X
                // by 2 also doubles Y.
                var newSize = chaserTarget.SideLengths.SetComponent(axis, chaserTarget.SideLengths.GetComponent(axis) * factor);
                var fin = new RectangularSolid(chaserTarget.Center, newSize);

                fin = PreserveRelativeScale(fin, axis);
                ExecuteComplexZoomToViewDataInVisibleVolume(fin, goNow, waiter);
            });
        }


        public void SetSpatialFieldOfView(double horiz, double vert, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                // Only orthographic cameras are handled; in perspective the waiter is signalled
                // and nothing changes.
                if (!Camera.IsOrtho)
                {
                    waiter?.Set();
                    return;
                }

                // Given horizontal and vertical extents are placed on the data axes nearest camera
                // right and up, and the target's depth is kept unchanged.
                var visToGl = Camera.NearestBasis.right.ToAxis();
                var visUpGl = Camera.NearestBasis.up.ToAxis();
                var visDeptGl = Camera.NearestBasis.pos.ToAxis();
                var right = visToGl.ToVector() * horiz;
                var up = visUpGl.ToVector() * vert;
                var depth = visDeptGl.ToVector() * _VolumeChaser.Target.SideLengths.GetComponent(visDeptGl);
                var size = right + up + depth;
                var volume = new RectangularSolid(_VolumeChaser.Target.Center, size);
                // Applied immediately, with no animation.
                ExecuteComplexZoomToViewDataInVisibleVolume(volume, true, waiter);
            });
        }


        public void SetFieldOfView(double vertFullFoV, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                // Only perspective cameras have a field of view here; an orthographic camera just
                // signals the waiter.
                if (Camera.IsOrtho)
                {
                    waiter?.Set();
                    return;
                }

                // Set directly on the camera with no animation.
                Camera.FieldOfView = vertFullFoV;
                waiter?.Set();
            });
        }

        public void RotateExplorer(bool isFine, MouseDragDataD3 mouse)
        {
            DoAtSync(() =>
            {
            });
        }

        private void StartRotatingExplorer(bool isFine, MouseDragDataD3 mouse)
        {
        }

        public void PanExplorer(Vector2d mouse)
        {
            // Uses the left Control key's current state as the fine flag.
            PanExplorer(Inputs.IsKeyDown(Keys.LControlKey), mouse);
        }

        public void PanExplorer(bool isFine, Vector2d mouse)
        {
        }

        private void StartPanningExplorer(bool isFine, Vector2d mouse)
        {
        }

        /// <summary>
        ///     Sets the reset volume and transitions to it
        /// </summary>
        /// <param name="bounds">Data volume</param>
        public void ResetConversion(RectangularSolid bounds, IResetWaiter waiter, bool goImmediately = false)
        {
            DoAtSync(() =>
            {
                // Stores the new reset box before moving, so a later Reset returns to these
                // bounds.
                ResetVolume = bounds;
                var v = ResetVolume;
                v = PreserveRelativeScale(v);
                ExecuteComplexZoomToViewDataInVisibleVolume(v, goImmediately, waiter);
            });
        }

        public void Reset(IResetWaiter waiter, bool goImmediately)
        {
            DoAtSync(() =>
            {
                // Moves to the stored reset box, adjusted so that flagged axes keep a common scale
                // change.
                var v = ResetVolume;
                v = PreserveRelativeScale(v);
                ExecuteComplexZoomToViewDataInVisibleVolume(v, goImmediately, waiter);
            });
        }

        public void ResetSingleAxis(D3 axis, IResetWaiter waiter, bool goNow)
        {
            DoAtSync(() =>
            {
                // Restores only one axis's bounds from the reset box and keeps the other two from
                // the current target; that axis then sets the scale for the other flagged axes.
                var current = _VolumeChaser.Target;
                var reset = ResetVolume;
                var min = current.Min.SetComponent(axis, reset.Min.GetComponent(axis));
                var max = current.Max.SetComponent(axis, reset.Max.GetComponent(axis));
                var v = RectangularSolid.FromMinMax(min, max);
                v = PreserveRelativeScale(v, axis);
                ExecuteComplexZoomToViewDataInVisibleVolume(v, goNow, waiter);
            });
        }

        public void ResetConversionSingleAxis(D3 axis, double dataMin, double dataMax, IResetWaiter waiter,
            bool goNow)
        {
            DoAtSync(() =>
            {
                // Changes the reset box and the current target on the same axis, so a later Reset
                // keeps the new bounds.
                var updatedResetState = SetAxis(ResetVolume, axis, dataMin, dataMax);
                ResetVolume = updatedResetState;
                var persistStructure = SetAxis(_VolumeChaser.Target, axis, dataMin, dataMax);
                persistStructure = PreserveRelativeScale(persistStructure, axis);
                ExecuteComplexZoomToViewDataInVisibleVolume(persistStructure, goNow, waiter);
            });
        }

        /// <summary>
        /// Replaces one axis's lower and upper bounds and leaves the other two as they are.
        /// </summary>
        private static RectangularSolid SetAxis(RectangularSolid r, D3 axis, double lo, double hi)
        {
            var min = r.Min.SetComponent(axis, lo);
            var max = r.Max.SetComponent(axis, hi);
            var u = RectangularSolid.FromMinMax(min, max);
            return u;
        }

        public void ZoomToSelection(RectangleF window, IResetWaiter waiter, bool goNow)
        {
            DoAtSync(() =>
            {
                // The four corners are unprojected onto a plane through the subject, normal to the
                // view direction, then taken into data space and bounded along the screen's right
                // and up axes.
                var p = new Plane3(Camera.Direction, Camera.Subject);
                var mouseCoords = new List<Vector2d>()
                {
                    new Vector2d(window.Left, window.Top),
                    new Vector2d(window.Left, window.Bottom),
                    new Vector2d(window.Right, window.Top),
                    new Vector2d(window.Right, window.Bottom)
                };
                var gl = mouseCoords.Select(i => ToDataCoords(Camera.UnProjectOntoPlane(i, p))).ToList();
                var right = gl.Max(i => i.GetComponent(Right));
                var left = gl.Min(i => i.GetComponent(Right));
                var top = gl.Max(i => i.GetComponent(Up));
                var bottom = gl.Min(i => i.GetComponent(Up));
                var visVolData = VisibleVolumeData();
                var fullDataWidth = visVolData.Max.GetComponent(Right) - visVolData.Min.GetComponent(Right);
                var fullDataHeight = visVolData.Max.GetComponent(Up) - visVolData.Min.GetComponent(Up);
                var fullDataDepth = visVolData.Max.GetComponent(Pos) - visVolData.Min.GetComponent(Pos);
                var widthFraction = (right - left) / fullDataWidth;
                var heightFraction = (top - bottom) / fullDataHeight;
                // Depth shrinks by the larger of the two on-screen fractions. With a 10 by 10 by
                // 10 visible volume and a 2 by 5 selection, the fractions 0.2 and 0.5 give a depth
                // of 5 centred on the old depth centre.
                var maxEncompassingFrac = Math.Max(widthFraction, heightFraction);
                var newDataDepth = fullDataDepth * maxEncompassingFrac;
                var center3d = visVolData.Center.GetComponent(Pos);
                var newMinDepth = center3d - newDataDepth / 2;
                var newMaxDepth = center3d + newDataDepth / 2;
                var min = new Vector3d().SetComponent(Right, left).SetComponent(Up, bottom).SetComponent(Pos, newMinDepth);
                var max = new Vector3d().SetComponent(Right, right).SetComponent(Up, top).SetComponent(Pos, newMaxDepth);
                var rs = RectangularSolid.FromMinMax(min, max);
                // The result is adjusted for flagged axes before the transition.
                ExecuteComplexZoomToViewDataInVisibleVolume(PreserveRelativeScale(rs), goNow, waiter);
            });
        }

        public void TransitionToAxesEqual3d(bool goImmediately, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                // With fewer than two flagged axes there is nothing to equalise, and the waiter is
                // signalled at once.
                if (ScaleEqualAxes.Count(i => i) < 2)
                {
                    waiter?.Set();
                    return;
                }
                var setAxesEqual = ScaleEqualAxes.ToDictionary().Where(i => i.Value).Select(i => i.Key).ToList();
                var dataVol = _VolumeChaser.Target;
                var oldData = VisibleVolumeGl();
                var fin = MakeAxesEqualSolid(setAxesEqual, dataVol, oldData);
                ExecuteComplexZoomToViewDataInVisibleVolume(fin, goImmediately, waiter);
            });
        }
        
        /// <summary>
        /// Gives every flagged axis the same data units per GL unit, taking the largest ratio so
        /// that no flagged axis shrinks. Data lengths X=10, Y=2 with GL lengths X=4, Y=2 give
        /// ratios 2.5 and 1, so X stays 10 and Y becomes 5.
        /// </summary>
        public static RectangularSolid MakeAxesEqualSolid(List<D3> axes, RectangularSolid subjectVolumeData, RectangularSolid subjectVolumeGl)
        {
            if (axes.Count < 2) return subjectVolumeData;
            var maxWrtGl = 0d;
            foreach (var a in axes)
                maxWrtGl = Math.Max(maxWrtGl, subjectVolumeData.SideLengths.GetComponent(a) / subjectVolumeGl.SideLengths.GetComponent(a));
            var newLengths = subjectVolumeData.SideLengths;
            foreach (var s in axes)
                newLengths = newLengths.SetComponent(s, subjectVolumeGl.SideLengths.GetComponent(s) * maxWrtGl);
            var fin = new RectangularSolid(subjectVolumeData.Center, newLengths);
            return fin;
        }

        /// <summary>
        /// Keeps the target's current maximum on that axis and changes only the minimum.
        /// </summary>
        public void SetMin(D3 axis, double value, IResetWaiter waiter, bool goImm = false)
        {
            SetMinMax(axis, value, _VolumeChaser.Target.Max.GetComponent(axis), waiter, goImm);
        }

        /// <summary>
        /// Keeps the target's current minimum on that axis and changes only the maximum.
        /// </summary>
        public void SetMax(D3 axis, double value, IResetWaiter waiter, bool goImm = false)
        {
            SetMinMax(axis, _VolumeChaser.Target.Min.GetComponent(axis), value, waiter, goImm);
        }

        /// <summary>
        /// Rebuilds the target with new bounds on one axis, then treats that axis as the master for
        /// the other flagged axes.
        /// </summary>
        public void SetMinMax(D3 axis, double min, double max, IResetWaiter waiter, bool goImm = false)
        {
            DoAtSync(() =>
            {
                var o = _VolumeChaser.Target;
                var newMin = o.Min.SetComponent(axis, min);
                var newMax = o.Max.SetComponent(axis, max);
                var result = RectangularSolid.FromMinMax(newMin, newMax);
                result = PreserveRelativeScale(result, axis);
                ExecuteComplexZoomToViewDataInVisibleVolume(result, goImm, waiter);
            });
        }

        /// <summary>
        /// Applies the largest growth among flagged axes to all of them. For a 10 by 10 target and
        /// a 20 by 15 request with X and Y flagged, the ratios are 2 and 1.5, so both sides become
        /// 20; unflagged axes keep the requested length.
        /// </summary>
        public RectangularSolid PreserveRelativeScale(RectangularSolid finish)
        {
            lock (_Baton)
            {
                var axes = WhereScaleEqual();
                if (axes.Count < 2) return finish;
                var max = 0d;
                foreach (var axis in axes)
                {
                    var change = finish.SideLengths.GetComponent(axis) / _VolumeChaser.Target.SideLengths.GetComponent(axis);
                    if (change > max) max = change;
                }

                return PreserveRelativeScale(finish, max);
            }
        }

        /// <summary>
        /// An unflagged master leaves the box unchanged; otherwise the master's ratio to the
        /// current target is applied to every flagged axis.
        /// </summary>
        private RectangularSolid PreserveRelativeScale(RectangularSolid finish, D3 master)
        {
            lock (_Baton)
            {
                if (!ScaleEqualAxes[master])
                {
                    return finish;
                }

                var desiredScaleChange = finish.SideLengths.GetComponent(master) / _VolumeChaser.Target.SideLengths.GetComponent(master);
                return PreserveRelativeScale(finish, desiredScaleChange);
            }
        }

        /// <summary>
        /// Lock is re-entrant for the same thread, so calls from the overloads above, which already
        /// hold _Baton, do not deadlock.
        /// </summary>
        private RectangularSolid PreserveRelativeScale(RectangularSolid finish, double desiredScaleChange)
        {
            lock (_Baton)
            {
                var otherScales = ScaleEqualAxes.ToDictionary().Where(i => i.Value).Select(i => i.Key).ToList();
                if (otherScales.Count < 2)
                {
                    return finish;
                }

                var b = _VolumeChaser.Target;
                // Per-axis ratios of the requested box to the current target. Flagged axes are
                // overwritten with the desired ratio, so multiplying back gives the requested
                // length on unflagged axes and the scaled target length on flagged ones.
                var c = finish.SideLengths.ComponentWiseDivide(b.SideLengths);
                foreach (var other in otherScales)
                {
                    c = c.SetComponent(other, desiredScaleChange);
                }

                var extents = b.SideLengths.ComponentWiseMultiply(c);
                return new RectangularSolid(finish.Center, extents);
            }
        }

        #endregion

        #endregion

        #region Transition API

        /// <summary>
        /// Turns the camera to the given viewing and up directions.
        /// </summary>
        public void Transition2(SignedAxis pos, SignedAxis up, Action onComplete)
        {
            this.RotateToOrientation(pos.ToVector(), up.ToVector());
        }

        /// <summary>
        /// Views along +X with +Z up, so the YZ plane faces the screen.
        /// </summary>
        public void Transition2dYZ(Action onComplete)
        {
            Transition2(SignedAxis.Xp, SignedAxis.Zp, onComplete);
        }

        /// <summary>
        /// Views along +Y with +Z up, so the XZ plane faces the screen.
        /// </summary>
        public void Transition2dXZ(Action onComplete)
        {
            Transition2(SignedAxis.Yp, SignedAxis.Zp, onComplete);
        }

        /// <summary>
        /// Views along +Z with +Y up, so the XY plane faces the screen.
        /// </summary>
        public void Transition2dXY(Action onComplete)
        {
            Transition2(SignedAxis.Zp, SignedAxis.Yp, onComplete);
        }

        public void Transition3d(IResetWaiter waiter = null, bool goNow = false)
        {
            // Aligns the camera with the axes nearest its current viewing and up directions.
            this.RotateToOrientation(Camera.NearestBasis.pos.ToVector(), Camera.NearestBasis.up.ToVector(), waiter, goNow);
        }

        #endregion

        #region Syncable

        /// <summary>
        ///     Sets the parameters required for the target camera settings to show the given window of data
        /// </summary>
        public void ExecuteComplexZoomToViewDataInVisibleVolume(RectangularSolid target, bool goImmediately,
            IResetWaiter waiter)
        {
            // The completion callback signals the caller's waiter before raising
            // VolumeChaseComplete.
            _VolumeChaser.SetTarget(target, goImmediately, () =>
            {
                waiter?.Set();
                OnVolumeChaseComplete();
            });

            // Notifies the base class of the change right after the target is set.
            OnSourceUpdatedInternally();
        }

        /// <summary>
        /// Called with each intermediate volume. CameraUpdated is always raised, ConversionUpdated
        /// only when the mapping changed; because both handlers recheck the viewable volume,
        /// VisibleVolumeUpdated fires at most once per call.
        /// </summary>
        private void VolumeChaserUpdated(RectangularSolid data)
        {
            if (_Conversion.MapToRange(data, VisibleVolumeGl()))
                OnConversionUpdated(); // Camera changed too
            OnCameraUpdated(); // Camera did not necessarily change here
        }


        /// <summary>
        /// The subscription is made after base registration, under _Baton, because it goes through
        /// _Sync.
        /// </summary>
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                _Sync.FrameComplete += _Sync_FrameComplete;
            }
        }

        /// <summary>
        /// While either animation is unfinished, each completed frame requests another update,
        /// which keeps the animation running until both goals are reached.
        /// </summary>
        private void _Sync_FrameComplete()
        {
            if (!_VolumeChaser.IsComplete() || !Camera.Orientation.IsComplete()) OnSourceUpdatedInternally();
        }

        /// <summary>
        /// True flags all three axes; false passes no axes, which clears every flag and leaves the
        /// volume as it is.
        /// </summary>
        public void SetAxesEqual(bool equal, IResetWaiter waiter, bool goNow = false)
        {
            if (equal)
                SetAxesEqual(waiter, goNow, D3.X, D3.Y, D3.Z);
            else
                SetAxesEqual(waiter, goNow);
        }

        public void SetAxesEqual(IResetWaiter waiter, bool goImmediately, params D3[] axes)
        {
            DoAtSync(() =>
            {
                // Duplicates are removed, and the new set replaces the old one entirely instead of
                // being merged into it.
                axes = axes.Distinct().ToArray();
                var scales = new D3Set<bool>();
                foreach (var a in axes)
                    scales[a] = true;
                ScaleEqualAxes = scales;
                TransitionToAxesEqual3d(goImmediately, waiter);
            });
        }

        public void SetProjectionType(bool ortho, IResetWaiter waiter, bool goNow)
        {
            DoAtSync(() =>
            {
                // Asking for the projection already in use only signals the waiter.
                if (Camera.IsOrtho == ortho)
                {
                    waiter?.Set();
                    return;
                }

                // The cube fraction is tweened alongside the camera's own projection tweens, so
                // the framing size and the projection change together.
                var targetSize = ortho
                    ? ViewSizeFractionCubeOrtho
                    : ViewSizeFractionCubePerspective;
                var args = Camera.TransitionProjection(ortho);
                var t = new Tween(ViewSizeFractionCube, targetSize, o =>
                {
                    ViewSizeFractionCube = o;
                    OnCameraUpdated();
                }, TweenType.LogisticSecondHalf, "ViewSizeFraction");
                args.Add(t);
                _Tween.Enqueue(TweenSequence.Parallel(args));
                // The waiter is signalled once the tweens are queued, not when they finish.
                waiter?.Set();
            });
        }

        #endregion

        #region event dispatch

        public event Action NearestBasisUpdated;

        public void OnNearestBasisUpdated()
        {
            NearestBasisUpdated?.Invoke();
        }

        public event Action CameraUpdated;

        /// <summary>
        /// Raises CameraUpdated, then VisibleVolumeUpdated only if the data-space visible volume
        /// actually changed.
        /// </summary>
        public void OnCameraUpdated()
        {
            CameraUpdated?.Invoke();
            if (DetermineViewableVolume())
                OnViewableVolumeUpdated();
        }

        public event Action ConversionUpdated;

        /// <summary>
        /// Same pattern as OnCameraUpdated, for mapping changes raised from VolumeChaserUpdated.
        /// </summary>
        public void OnConversionUpdated()
        {
            ConversionUpdated?.Invoke();
            if (DetermineViewableVolume())
                OnViewableVolumeUpdated();
        }

        public event Action VisibleVolumeUpdated;

        public void OnViewableVolumeUpdated()
        {
            VisibleVolumeUpdated?.Invoke();
        }

        #endregion


        #region IBackgroundInputRecipient

        public void DisableAllInteractions()
        {
            _DisableAllInteractions = true;
        }

        /// <summary>
        /// Disabled interactions win over the mode; an unrecognised mode also gives an empty list.
        /// </summary>
        public List<UserActionBase> BackgroundInteractions()
        {
            if (_DisableAllInteractions) return new List<UserActionBase>();
            switch (ControlMode)
            {
                case ControlMode3d.Standard:
                    return StandardBackgroundInteractions();
                case ControlMode3d.Globe:
                    return GlobeBackgroundInteractions();
                default:
                    return new List<UserActionBase>();
            }
        }

        private void GlobeRotate(bool isFine, MouseDragEventArgs mouse)
        {
            DoAtSync(() =>
            {
                // Anchoring follows Rotate, but the anchor here is read from the drag event
                // arguments directly.
                if (mouse.IsResetting || !_InitMouseRot.HasValue || isFine != _RotWasFine)
                {
                    _InitMouseRot = mouse.DragCurrent;
                    _InitRotMat = Camera.Orientation.Current;
                    _RotWasFine = isFine;
                }
                var sideLengths = _VolumeChaser.Target.SideLengths;
                // Rotation speed follows zoom. A target X length of 0.5 against a reference length
                // of 1 halves the angle, so zoomed-in views turn more slowly.
                var scale = sideLengths.X / GlobeVolumeData.SideLengths.X;
                var deltaMouse = mouse.DragCurrent - _InitMouseRot.Value;
                var rotation = -RotationFromMouse(isFine, deltaMouse) * scale;

                // Keeps GlobeUpAxis upright while rotating, and applies the result at once.
                var target = RotationChaser.RotateAndPreserveUp(_InitRotMat, rotation.X, rotation.Y, GlobeUpAxis);
                Camera.Orientation.SetTarget(target, true);

                // Recentres the data target on the new orientation's third column, keeping its
                // size, with no animation.
                var rscAxis = target.Column3;
                var rs = new RectangularSolid(rscAxis, sideLengths);

                ExecuteComplexZoomToViewDataInVisibleVolume(rs, true, null);

                // Clears the pan and zoom anchors, as Rotate does.
                _LastMousePan = null;
                _LastMouseZoom = null;
            });
        }

        private void GlobeRotate90(bool isRight)
        {
        }

        private void GlobeRotateNearestCardinal()
        {
        }

        /// <summary>
        /// Globe mode offers projection switching, left-drag rotation (Ctrl for fine), Z-drag zoom
        /// and wheel zoom, but no pan, reset or plane alignment.
        /// </summary>
        private List<UserActionBase> GlobeBackgroundInteractions()
        {
            var rt = new List<UserActionBase>();
            // Holding 3 with D switches to perspective, and 2 with D switches to orthographic.
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.D3, Keys.D)),
                "View with perspective projection",
                () => SetProjectionType(false, null, false),
                InputEventType.KeyDown, MenuItemInfo.Perspective3d()));
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.D2, Keys.D)),
                "View with orthographic projection",
                () => SetProjectionType(true, null, false),
                InputEventType.KeyDown, MenuItemInfo.Orthographic3d()));
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys()),
                "Rotate the camera around the data",
                d => GlobeRotate(false, d),
                MenuItemInfo.Rotate()));
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.LControlKey)),
                "Rotate the camera around the data with fine precision",
                d => GlobeRotate(true, d),
                MenuItemInfo.RotateFine()));
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.Z)),
                "Zoom in or out",
                d => Zoom(false, new MouseDragDataD3(d.Data())),
                MenuItemInfo.ZoomBig()));
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.Control, Keys.Z)),
                "Zoom in or out with fine precision",
                d => Zoom(true, new MouseDragDataD3(d.Data())),
                MenuItemInfo.ZoomFine()));
            // The sign of the wheel delta chooses the direction; the same wheel binding is
            // registered with and without the left button held.
            rt.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.KeysOnly()),
                "Zoom in or out.",
                b => this.Zoom(b.Delta > 0),
                InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            rt.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys()),
                "Zoom in or out.",
                b => this.Zoom(b.Delta > 0),
                InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            return rt;
        }

        /// <summary>
        /// Standard mode adds reset, 90 and 180 degree camera turns, equal-axis toggling, plane
        /// alignment and shift-drag panning to the globe set of controls.
        /// </summary>
        private List<UserActionBase> StandardBackgroundInteractions()
        {
            var rt = new List<UserActionBase>();
            // A double click with nothing held returns to the stored reset box with animation.
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.Empty()),
                "Reset zoom and panning",
                () => Reset(null, false),
                InputEventType.MouseDoubleClick, MenuItemInfo.ResetView()));
            // Ctrl with R, L, F or M turns the camera through the RotateRight, RotateLeft,
            // Rotate180 and Rotate180LeftRight helpers.
            rt.Add(new UserAction(
                new ActivationPrecondition(false, HoldingState.KeysOnly(Keys.LControlKey, Keys.R)),
                "Rotate the camera 90 degrees to the right",
                () => this.RotateRight(),
                InputEventType.KeyDown, MenuItemInfo.RotateCameraRight()));
            rt.Add(new UserAction(
                new ActivationPrecondition(false, HoldingState.KeysOnly(Keys.LControlKey, Keys.L)),
                "Rotate the camera 90 degrees to the left",
                () => this.RotateLeft(),
                InputEventType.KeyDown, MenuItemInfo.RotateCameraLeft()));
            rt.Add(new UserAction(
                new ActivationPrecondition(false, HoldingState.KeysOnly(Keys.LControlKey, Keys.F)),
                "Rotate camera to flip up-down",
                () => this.Rotate180(),
                InputEventType.KeyDown, MenuItemInfo.FlipUpDown()));
            rt.Add(new UserAction(
                new ActivationPrecondition(false, HoldingState.KeysOnly(Keys.LControlKey, Keys.M)),
                "Rotate camera to flip left-right",
                () => this.Rotate180LeftRight(),
                InputEventType.KeyDown, MenuItemInfo.FlipLeftRight()));
            rt.Add(new UserAction(
                new ActivationPrecondition(false, HoldingState.KeysOnly(Keys.Control, Keys.E)),
                "Toggle axis scale equality",
                () =>
                {
                    // Clears every flag when all three are equal; otherwise flags all three, and
                    // the menu label shows the state that the toggle will switch to.
                    SetAxesEqual(!AllAxesEqual, null);
                }, InputEventType.KeyDown, MenuItemInfo.AxesEqual(), () => AllAxesEqual ? "Off" : "On"));
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.D3, Keys.D)),
                "View with perspective projection",
                () => SetProjectionType(false, null, false),
                InputEventType.KeyDown, MenuItemInfo.Perspective3d()));
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.D2, Keys.D)),
                "View with orthographic projection",
                () => SetProjectionType(true, null, false),
                InputEventType.KeyDown, MenuItemInfo.Orthographic3d()));
            // Pressing two axis keys together aligns the view with that plane; Escape snaps to the
            // nearest cardinal orientation.
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.X, Keys.Y)),
                "View perpendicular to the XY plane",
                () => Transition2dXY(null),
                InputEventType.KeyDown, MenuItemInfo.AxisAlignXY()));
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.X, Keys.Z)),
                "View perpendicular to the XZ plane",
                () => Transition2dXZ(null),
                InputEventType.KeyDown, MenuItemInfo.AxisAlignXZ()));
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.Y, Keys.Z)),
                "View perpendicular to the YZ plane",
                () => Transition2dYZ(null),
                InputEventType.KeyDown, MenuItemInfo.AxisAlignYZ()));
            rt.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.Escape)),
                "View perpendicular to nearest Cardinal plane",
                () => Transition3d(),
                InputEventType.KeyDown, MenuItemInfo.AxisAlign3d()));
            // Left Shift with a left drag pans, and adding left Control makes it fine; these
            // differ from plain rotate only in the keys held.
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.LShiftKey)),
                "Pan the data",
                p => Pan(false, new MouseDragDataD3(p.Data())),
                MenuItemInfo.Pan()));
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.LShiftKey, Keys.LControlKey)),
                "Pan the data with fine precision",
                p => Pan(true, new MouseDragDataD3(p.Data())),
                MenuItemInfo.PanFine()));
            // A plain left drag rotates around the data, and left Control makes it fine.
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys()),
                "Rotate the camera around the data",
                d => Rotate(false, new MouseDragDataD3(d.Data())),
                MenuItemInfo.Rotate()));
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.LControlKey)),
                "Rotate the camera around the data with fine precision",
                d => Rotate(true, new MouseDragDataD3(d.Data())),
                MenuItemInfo.RotateFine()));
            // Holding Z while dragging zooms from vertical mouse travel; Control makes the zoom
            // fine.
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.Z)),
                "Zoom in or out",
                d => Zoom(false, new MouseDragDataD3(d.Data())),
                MenuItemInfo.ZoomBig()));
            rt.Add(new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.Control, Keys.Z)),
                "Zoom in or out with fine precision",
                d => Zoom(true, new MouseDragDataD3(d.Data())),
                MenuItemInfo.ZoomFine()));
            // The sign of the wheel delta picks the direction, as in globe mode.
            rt.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.KeysOnly()),
                "Zoom in or out.",
                b => this.Zoom(b.Delta > 0),
                InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            rt.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys()),
                "Zoom in or out.",
                b => this.Zoom(b.Delta > 0), InputEventType.Wheel, MenuItemInfo.Hidden(true)));
            // Hidden-precondition wheel entries carrying the explicit zoom-in and zoom-out menu
            // items; each calls Zoom with a fixed direction.
            rt.Add(new UserAction(new ActivationPrecondition(false, HoldingState.Any()),
                "Zoom in", () => this.Zoom(true), InputEventType.Wheel,
                MenuItemInfo.ZoomIn()));
            rt.Add(new UserAction(new ActivationPrecondition(false, HoldingState.Any()),
                "Zoom out", () => this.Zoom(false), InputEventType.Wheel,
                MenuItemInfo.ZoomOut()));
            return rt;
        }

        #endregion
    }
}
