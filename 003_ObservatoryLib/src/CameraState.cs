/*
 * Holds a camera's state: look-at target, distance from it, field of view, viewport, window
 * placement, orthographic flag, screen area and a RotationChaser orientation. From these it
 * derives projection and model-view matrices, projects points to pixels and unprojects pixels back
 * to rays and planes. Every property setter calls OnUpdated, which marks the cached matrices
 * stale, drops their inverses and raises Updated. Rotation changes also drop the cached nearest
 * axis basis. Project and UnProject rebuild matrices lazily on their next call. Serialize and
 * FromBytes write and read the state in one fixed field order. Tweens switch between orthographic
 * and perspective while keeping the visible height at the subject constant.
 */
using BytePackage;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{

    public class CameraState
    {
        public const double ZoomStep = 1.1;
        
        /// <summary>
        /// The near plane scales with distance: at SubjectDistance 2.5 it sits at 0.025, while the
        /// far plane stays fixed at FarClipPlane.
        /// </summary>
        public static double NearClipPlaneFraction = 0.01f;
        public static double FarClipPlane = 2000;
        /// <summary>
        /// Height the camera is tweened to before switching to orthographic.
        /// </summary>
        public static double CamHighEnough = 50;
        public static double CamHeightLow = 2.5;

        /// <summary>
        /// Chosen so the default field of view, CameraZoom3d / CamHeightLow, is PI/4 (45 degrees)
        /// at the default height 2.5.
        /// </summary>
        public static double CameraZoom3d = Math.PI / 4 * CamHeightLow;

        /// <summary>
        /// Start stale so the first Project or UnProject builds both matrices.
        /// </summary>
        bool _ProjOutdated = true;
        bool _ModelOutdated = true;
        
        public double MinZoomInvariant = 0.01;
        public double MaxZoomInvariant = 2.5;
        /// <summary>
        /// Supplies the current rotation used for Right, Up and Direction; its callback calls
        /// OnUpdated(true).
        /// </summary>
        public RotationChaser Orientation;

        /// <summary>
        /// Every setter below stores the value and calls OnUpdated(false), so any change
        /// invalidates the cached matrices and raises Updated.
        /// </summary>
        public Vector3d Subject //look at target
        {
            get
            {
                return _Subject;
            }

            set
            {
                _Subject = value;
                OnUpdated(false);
            }
        }

        public double SubjectDistance //distance from look at target
        {
            get
            {
                return _SubjectDistance;
            }

            set
            {
                _SubjectDistance = value;
                OnUpdated(false);
            }
        }

        public double FieldOfView
        {
            get
            {
                return _FieldOfView;
            }

            set
            {
                _FieldOfView = value;
                OnUpdated(false);
            }
        }

        public Size ViewPort
        {
            get
            {
                return _ViewPort;
            }

            set
            {
                _ViewPort = value;
                OnUpdated(false);
            }
        }

        public int ViewPortLeft
        {
            get
            {
                return _ViewPortLeft;
            }

            set
            {
                _ViewPortLeft = value;
                OnUpdated(false);
            }
        }

        public int ViewPortTop
        {
            get
            {
                return _ViewPortTop;
            }

            set
            {
                _ViewPortTop = value;
                OnUpdated(false);
            }
        }

        public int WindowHeight
        {
            get
            {
                return _WindowHeight;
            }

            set
            {
                _WindowHeight = value;
                OnUpdated(false);
            }
        }

        public bool IsOrtho
        {
            get
            {
                return _IsOrtho;
            }

            set
            {
                _IsOrtho = value;
                OnUpdated(false);
            }
        }

        public RectangularArea ScreenArea
        {
            get
            {
                return _ScreenArea;
            }

            set
            {
                _ScreenArea = value;
                OnUpdated(false);
            }
        }
        
        private Vector3d _Subject;
        double _SubjectDistance;
        double _FieldOfView;
                
        Size _ViewPort;
        int _ViewPortLeft;
        int _ViewPortTop;
        int _WindowHeight;

        bool _IsOrtho;

        RectangularArea _ScreenArea;

        object _BasisBaton = new object();
        /// <summary>
        /// Cached result of NearestBasis; null means it must be recomputed, and only a rotation
        /// resets it.
        /// </summary>
        Nullable<SignedAxisBasis> _NearestBasis;

        /// <summary>
        /// Field order here must match the reads in FromBytes exactly; the orientation written is
        /// Orientation.Target, not the current rotation.
        /// </summary>
        public BytePack Serialize()
        {
            BytePack bp = new BytePack();
            var targ = Orientation.Target;

            var angleSpace = targ.AllValues();
            bp.AddDoubles(angleSpace);

            bp.AddDouble(Subject.X);
            bp.AddDouble(Subject.Y);
            bp.AddDouble(Subject.Z);
            
            bp.AddDouble(SubjectDistance);
            bp.AddDouble(FieldOfView);

            bp.AddInt(ViewPort.Width);
            bp.AddInt(ViewPort.Height);
            bp.AddInt(ViewPortLeft);
            bp.AddInt(ViewPortTop);
            bp.AddInt(WindowHeight);

            bp.AddBool(IsOrtho);

            bp.AddDouble(ScreenArea.Min.X);
            bp.AddDouble(ScreenArea.Min.Y);
            bp.AddDouble(ScreenArea.Max.X);
            bp.AddDouble(ScreenArea.Max.Y);

            return bp;
        }

        public static CameraState FromBytes(BytePack pack)
        {
            // Reads back in the order Serialize wrote: orientation, subject, distance, field of
            // view, viewport size, left, top, window height, ortho flag, screen area.
            Matrix3 orientation = new Matrix3(pack.ReadDoubles(-1));

            Vector3d Subject = new Vector3d(pack.ReadDouble(), pack.ReadDouble(), pack.ReadDouble());

            double SubjectDistance = pack.ReadDouble();
            double FieldOfView = pack.ReadDouble();

            Size ViewPort = new Size(pack.ReadInt(), pack.ReadInt());
            
            int ViewPortLeft = pack.ReadInt();
            int ViewPortTop = pack.ReadInt();

            int WindowHeight = pack.ReadInt();

            bool IsOrtho = pack.ReadBool();

            RectangularArea ScreenArea = RectangularArea.FromMinMax(new Vector2d(pack.ReadDouble(), pack.ReadDouble()), new Vector2d(pack.ReadDouble(), pack.ReadDouble()));

            // ViewPortLeft, ViewPortTop and WindowHeight are not constructor parameters, so the
            // initializer sets them; the completion callback is a no-op.
            return new CameraState(Subject, FieldOfView, SubjectDistance, IsOrtho, ViewPort, orientation, ScreenArea, () => { })
            {
                Subject = Subject,
                SubjectDistance = SubjectDistance,
                FieldOfView = FieldOfView,
                
                ViewPortLeft = ViewPortLeft,
                ViewPortTop = ViewPortTop,
                
                WindowHeight = WindowHeight,

                ScreenArea = ScreenArea
            };
        }

        public Matrix4d ProjectionMatrix()
        {
            Matrix4d Projection;
            if (IsOrtho)
            {
                // The orthographic box uses the visible width and height at the subject, so the
                // subject plane keeps the same extent as under perspective.
                var spaceFov = SpatialFieldOfViewGlAtSubject;
                Projection = Matrix4d.CreateOrthographic(spaceFov.X, spaceFov.Y, NearClipPlaneFraction * SubjectDistance, FarClipPlane);
            }
            else
            {
                Projection = Matrix4d.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearClipPlaneFraction * SubjectDistance, FarClipPlane);
            }
            // Copies the matrix into _Proj for Project and UnProject and clears the stale flag.
            VectorExtensions.Components(Projection, ref _Proj);

            _ProjOutdated = false;

            return Projection;
        }

        public Matrix4d ModelViewMatrix()
        {
            // The eye sits at Subject plus SubjectDistance along Direction and looks back at
            // Subject; for example Direction (0,0,1), distance 2.5 and subject at origin put the
            // eye at (0,0,2.5).
            var cameraPos = SubjectDistance * Direction;

            var point = Matrix4d.LookAt(Subject.X + cameraPos.X, Subject.Y + cameraPos.Y, Subject.Z + cameraPos.Z,
                                        Subject.X, Subject.Y, Subject.Z,
                                        Up.X, Up.Y, Up.Z);

            VectorExtensions.Components(point, ref _Model);
            
            _ModelOutdated = false;
            
            return point;
        }

        public double AspectRatio
        {
            get
            {
                // Screen area side ratio times viewport pixel ratio; a unit square in an 800 by
                // 600 viewport gives 1 * 800/600 = 1.333.
                return (ScreenArea.SideLengths.X / ScreenArea.SideLengths.Y) * ((double)ViewPort.Width / (double)ViewPort.Height);
            }
        }

        public double Zoom {
            get
            {
                return FieldOfView * SubjectDistance;
            }
        }

        public Vector3d Right
        {
            get
            {
                // Right, Up and Direction are columns 1, 2 and 3 of the current orientation
                // matrix.
                return Orientation.Current.Column1;
            }
        }

        public Vector3d Up
        {
            get
            {
                return Orientation.Current.Column2;
            }
        }

        public Vector3d Direction
        {
            get
            {
                return Orientation.Current.Column3;
            }
        }

        public Vector3d Position
        {
            get
            {
                return Subject + (SubjectDistance * Direction);
            }
        }

        public double Theta
        {
            get
            {
                var dir = Direction;
                // Atan2 returns (-PI, PI]; negatives are shifted into [0, 2PI), so Direction
                // (0,-1,0) gives -PI/2, reported as 3PI/2.
                double result = Math.Atan2(dir.Y, dir.X);
                if (result < 0)
                {
                    result += (2 * Math.PI);
                }
                return result;
            }
        }

        public double Phi
        {
            get
            {
                // Asin yields [-PI/2, PI/2] and returns NaN if the Y component lies outside [-1,
                // 1].
                return Math.Asin(Direction.Y);
            }
        }

        public Vector2d SpatialFieldOfViewGlAtSubject
        {
            get
            {
                // Visible height at the subject is 2d tan(fov/2); at d 2.5 and fov PI/4 that is 5
                // * 0.414 = 2.07, and the width is this times AspectRatio.
                var sizeAtDist = 2 * SubjectDistance * Math.Tan(FieldOfView / 2);
                var aspect = AspectRatio;
                return new Vector2d(sizeAtDist * aspect, sizeAtDist);
            }
        }

        public double ZoomInvariantRange
        {
            get
            {
                // With the defaults 2.5 / 0.01 this is 250.
                return MaxZoomInvariant / MinZoomInvariant;
            }
        }

        public double ZoomInvariant {
            get
            {
                // Visible height at the subject plane; SetHeightZoomInvariant holds this constant
                // while trading distance against field of view.
                return SpatialFieldOfViewGlAtSubject.Y;
            }
        }

        public SignedAxisBasis NearestBasis
        {
            get
            {
                lock(_BasisBaton)
                {
                    // Computed once per rotation: Direction and Up are read under a lock on this,
                    // snapped to cardinal axes, and right is the snapped cross product of up and
                    // direction.
                    if (!_NearestBasis.HasValue)
                    {
                        Vector3d otherForward;
                        Vector3d forward;
                        lock (this)
                        {
                            forward = Direction.GetCloseCardinalVectors(Up, out otherForward);
                        }
                        var nearestDirection = forward.NearestCardinalVector();
                        var nearestUp = otherForward.NearestCardinalVector();
                        var nearestRight = nearestUp.Cross(nearestDirection).NearestCardinalVector();

                        _NearestBasis = new SignedAxisBasis(nearestDirection.ToSignedAxis(), nearestUp.ToSignedAxis(), nearestRight.ToSignedAxis());
                    }
                    return _NearestBasis.Value;
                }
                
            }
        }

        /// <summary>
        /// Serializes Project calls, which share _Port and _TempScratch.
        /// </summary>
        object _ProjBaton = new object();

        /// <summary>
        /// Column data of the 4x4 model-view and projection matrices; _Port holds x, y, width,
        /// height.
        /// </summary>
        double[] _Model = new double[16];
        double[] _Proj = new double[16];
        double[] _Port = new double[4];

        double[] _TempScratch = new double[8];
        
        public CameraState(Vector3d centerGL, double fieldOfView, double height, bool isOrtho, Size viewport, Matrix3 orientation, RectangularArea screenArea, Action onComplete)
        {
            // Each assignment goes through a property setter and so calls OnUpdated; the viewport
            // is copied into a new Size.
            Subject = centerGL;
            FieldOfView = fieldOfView;
            SubjectDistance = height;
            IsOrtho = isOrtho;
            ViewPort = new Size(viewport.Width, viewport.Height);
            Orientation = new RotationChaser(orientation, () => OnUpdated(true), onComplete);
            ScreenArea = screenArea;
        }
        
        /// <summary>
        /// Defaults: subject at the conversion centre, field of view PI/4, height 2.5, identity
        /// orientation and unit-square screen area.
        /// </summary>
        public CameraState(bool isOrtho, Size viewport, Action onComplete) :
            this(CoordinateConverter.ConversionCenterGl, CameraZoom3d / CamHeightLow, CamHeightLow, isOrtho, viewport, Matrix3.Identity(), RectangularArea.UnitSquare(), onComplete)
        {
        }

        public Vector2d Project(Vector3d point)
        {
            lock (_ProjBaton)
            {
                if (_ModelOutdated)
                {
                    ModelViewMatrix();
                }
                if (_ProjOutdated)
                {
                    ProjectionMatrix();
                }

                // The port starts at 0,0, so results are in viewport-local pixels, not window
                // pixels.
                _Port[0] = 0;
                _Port[1] = 0;
                _Port[2] = _ViewPort.Width;
                _Port[3] = _ViewPort.Height;
                return point.Project(_Model, _Proj, _Port, ScreenArea, !IsOrtho, ref _TempScratch);
            }
        }

        public Vector4d UnProject(Vector2d mouse, float z = 0)
        {
            // Same lazy rebuild as Project but without taking _ProjBaton.
            if (_ModelOutdated)
            {
                ModelViewMatrix();
            }
            if (_ProjOutdated)
            {
                ProjectionMatrix();
            }

            _Port[0] = 0;
            _Port[1] = 0;
            _Port[2] = _ViewPort.Width;
            _Port[3] = _ViewPort.Height;

            // Inverses are cached until OnUpdated clears them, so repeated unprojects between
            // changes invert each matrix once.
            if (_ProjInv == null)
            {
                _ProjInv = _Proj.FromFloatArray().Invert();
            }

            if (_ModelInv == null)
            {
                _ModelInv = _Model.FromFloatArray().Invert();
            }

            return GLProjections.UnProject(_ProjInv.Value, 
                                   _ModelInv.Value, 
                                   _Port, mouse, z);
        }

        Matrix4d? _ProjInv;
        Matrix4d? _ModelInv;

        public Vector3d UnProjectOntoPlane(Vector2d pixel, Plane3 plane)
        {
            return plane.Intersect(UnprojectRay(pixel));
        }
        
        public Vector3d UnProjectOntoSubjectPlane(Vector2d pixel)
        {
            // Plane through the subject perpendicular to the viewing direction.
            return UnProjectOntoPlane(pixel, new Plane3(Direction, Subject));
        }

        public Ray3 UnprojectRay(Vector2d pixel)
        {
            // Depths -1 and 1 are the near and far planes in normalized device depth, giving a ray
            // from near to far through the pixel.
            var nearGl = UnProject(pixel, -1).ToVector3d();
            var farGl = UnProject(pixel, 1).ToVector3d();

            return new Ray3(nearGl, farGl - nearGl);
        }

        public void Resize(Size size, RectangularArea screenArea = null)
        {
            ObsLogger.VizLogger.Info("CAMERA RESIZE: " + size.ToString());
            if (screenArea != null)
            {
                ScreenArea = screenArea;
            }
            // Non-positive sizes are clamped to 1 so AspectRatio never divides by zero.
            if (size.Width <= 0)
            {
                size.Width = 1;
            }
            if (size.Height <= 0)
            {
                size.Height = 1;
            }
            // The ViewPort setter already raises Updated, so with the following call Updated fires
            // at least twice per resize.
            ViewPort = size;
            OnUpdated();
        }

        public event Action NearestBasisUpdated;
        public event Action Updated;

        private void OnUpdated(bool rotated = false)
        {
            // Only a rotation invalidates the snapped basis; moves and zooms keep it.
            if (rotated)
            {
                lock (_BasisBaton)
                {
                    _NearestBasis = null;
                }

            }
            _ModelOutdated = true;
            _ProjOutdated = true;
            _ProjInv = null;
            _ModelInv = null;
            if (Updated != null)
            {
                Updated();
            }
        }

        public List<Tween> TransitionProjection(bool ortho)
        {
            if (ortho)
            {
                // Going to orthographic: tween up to CamHighEnough, where the field of view is
                // narrowest, and switch the flag only when the tween completes.
                var add = TweenHeightZoomInvariant(SubjectDistance, CamHighEnough);
                add.OnComplete += () => IsOrtho = true;
                return EnumerableExtensions.Lone(add);
            }
            else
            {
                // Going back: switch to perspective at the start, then tween down from
                // CamHighEnough to the height at which the default field of view shows the same
                // extent.
                var add = TweenHeightZoomInvariant(CamHighEnough, GetPerspectiveHeight());
                add.OnStart += () => IsOrtho = false;
                return EnumerableExtensions.Lone(add);
            }
        }

        public Tween TweenHeightZoomInvariant(double start, double destination)
        {
            return new Tween(start, destination, SetHeightZoomInvariant, TweenType.Linear, "TweenHeightMaintainFoVSpatial");
        }

        public void SetHeightZoomInvariant(double o)
        {
            var height = o;
            // Solves the visible-height formula for field of view; with invariant 2.07 and height
            // 50, fov = 2 atan(2.07/100), about 0.041 rad, leaving the invariant unchanged.
            var fov = 2 * Math.Atan(ZoomInvariant / (2 * height));
            FieldOfView = fov;
            SubjectDistance = height;
        }

        public double GetPerspectiveHeight()
        {
            // Inverse of the above with the default PI/4 field of view: invariant 2.07 gives 2.07
            // / (2 tan(PI/8)), about 2.5.
            var fov = CameraZoom3d / CamHeightLow;

            return ZoomInvariant / (2 * Math.Tan(fov / 2));
        }

        public Stencil MakeStencil(RectangularArea area)
        {
            // Shifts the area by the viewport position: x adds the left offset, y subtracts the
            // top offset.
            var left = area.Min.X + ViewPortLeft;
            var bottom = area.Min.Y - ViewPortTop;
            var right = area.Max.X + ViewPortLeft;
            var top = area.Max.Y - ViewPortTop;
            return new Stencil(left, right, bottom, top);
        }

        /// <summary>
        /// Distance from the top of the window to the top of the viewport
        /// </summary>
        public int ViewportTopFlipped
        {
            get
            {
                // Example: window 1000, top 100, viewport height 600 gives 300.
                return WindowHeight - ViewPortTop - ViewPort.Height;
            }
        }

        public IntPair WindowPixelToScreenPixel(int x, int y)
        {
            // Converts window pixel coordinates to viewport-local ones; with left 50 and flipped
            // top 300, (150, 400) becomes (100, 100).
            return new IntPair(x - ViewPortLeft, y - ViewportTopFlipped);
        }

        public Vector2d WindowPixelToScreenPixel(Vector2d xy)
        {
            return new Vector2d(xy.X - ViewPortLeft, xy.Y - ViewportTopFlipped);
        }
    }
}
