using System;
using ObservatoryLib.Annotations;

namespace ObservatoryLib
{
    /// <summary>
    /// An interface for working with a 3d camera.
    /// Wraps requests to an actual <see cref="IViewer3d"/>, in an async context.
    /// </summary>
    /// <typeparam name="TX">Type of X data</typeparam>
    /// <typeparam name="TY">Type of Y data</typeparam>
    /// <typeparam name="TZ">Type of Z data</typeparam>
    public class Camera3dAccessor<TX, TY, TZ>
        where TX : struct, IReal<TX> where TY : struct, IReal<TY> where TZ : struct, IReal<TZ>
    {
        /// <summary>
        /// View this camera is controlling
        /// </summary>
        private IViewer3d _View;

        /// <summary>
        /// Queue to enqueue visual actions on when waiting / async is desired.
        /// </summary>
        private SyncDisplayQueue _Async;

        /// <summary>
        /// Min/max requests go through this manager rather than the view, so the values stay in the
        /// TX/TY/TZ data types until it converts them.
        /// </summary>
        private CameraMan3<TX,TY,TZ> _CameraMan;

        /// <summary>
        /// Turns the plain numeric corners of a RectangularSolid back into typed V3 values for the
        /// typed ResetMinMax overload.
        /// </summary>
        private TypeFactory<TX, TY, TZ> _Factory = new TypeFactory<TX, TY, TZ>();

        /// <summary>
        /// Initialize a camera to have the given view.
        /// </summary>
        /// <param name="queue">Queue for async requests, if desired</param>
        /// <param name="cameraMan">Camera manager</param>
        /// <param name="view">View</param>
        public Camera3dAccessor(SyncDisplayQueue queue, CameraMan3<TX,TY,TZ> cameraMan, [NotNull] IViewer3d view)
        {
            // The queue may be null as long as every call passes waitForCompletion false, because
            // Execute only touches it when waiting is requested.
            _Async = queue;
            _CameraMan = cameraMan;
            _View = view;
        }

        /// <summary>
        /// The camera's "facing" direction, the direction the camera is pointing in, and the camera's up and right directions.
        /// </summary>
        public void GetOrientation(out Vector3d facing, out Vector3d right, out Vector3d up)
        {
            CameraState state = _View.Camera;
            // The view keeps Direction pointing opposite to where the camera looks, so it is
            // negated here to report the facing direction. The setters negate again before handing
            // a direction to the view.
            facing = -1 * state.Direction;
            right = state.Right;
            up = state.Up;
        }

        /// <summary>
        /// Set the camera's orientation -- the direction it is facing.
        /// </summary>
        public void SetOrientation(Vector3d facing, bool goImmediately=false, bool waitForCompletion = true)
        {
            // The facing vector is unitized before negation, so its length doesn't matter, e.g.
            // (0, 0, 5) becomes a view direction of (0, 0, -1). A zero vector has no direction to
            // unitize.
            Execute(m => _View.RotateToDirection((-1*facing.Unitize()), m, goImmediately), waitForCompletion);
        }

        /// <summary>
        /// Set the camera's orientation, specifying both the direction it is facing, and its up direction.
        /// </summary>
        public void SetOrientation(Vector3d facing, Vector3d up, bool goNow = false)
        {
           // This overload never goes through Execute. It passes a null waiter and returns without
           // waiting, even when the move is animated.
           _View.RotateToOrientation((-1*facing.Unitize()), up.Unitize(), null, goNow);
        }

        /// <summary>
        /// The "target" the camera is pointing at
        /// </summary>
        public Vector3d GetSubject()
        {
            // The subject is read as the center of the visible data volume, not as a point stored
            // on the camera state.
            return _View.VisibleVolumeData().Center;
        }

        /// <summary>
        /// Set the subject of the camera's gaze. This will orient the camera towards the given point.
        /// </summary>
        /// <param name="position">Position to move the camera to face, in reference to the data range</param>
        /// <param name="goImmediately">True to perform the behavior immediately; false to animate it</param>
        public void SetSubject(Vector3d position, bool goImmediately = false, bool waitForCompletion = true)
        {
            Execute(m=>_View.LookAt(position, m, goImmediately), waitForCompletion);
        }

        /// <summary>
        /// The camera's position.
        /// </summary>
        public Vector3d GetPosition()
        {
            // The camera state holds its position in view space, so it is converted to data
            // coordinates to match the coordinates SetPosition takes.
            return _View.Converter.ToDataCoords(_View.Camera.Position);
        }

        /// <summary>
        /// Set the camera's position.
        /// </summary>
        public void SetPosition(Vector3d position, bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m=>_View.SetPosition(position, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Change the camera's position to rotate its view horizontally and vertically by a certain amount from its
        /// current value.
        /// </summary>
        public void RotateRelative(double horizontal, double vertical, bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m=> _View.RotateRelative(horizontal, vertical, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Pan the camera by x and y pixels in screen space, so that the center of the output trails that distance
        /// opposite the specified direction. ex: With 0 horizontal offset and 40 pixel vertical offset, the rendering
        /// will be shifted down 40 pixels -- though this will behave differently if the camera is using orthographic or
        /// perspective projection.
        /// <para/>Call <see cref="PanRelativePixels"/>(0, 0) to center the view.
        /// </summary>
        /// <param name="horizontal">Horizontal shift (pixels)</param>
        /// <param name="vertical">Vertical shift (pixels)</param>
        public void PanRelativePixels(double horizontal, double vertical)
        {
            _View.PanRelativePixels(horizontal, vertical);
        }

        /// <summary>
        /// Change the camera's position to become closer to or farther from the subject of its gaze by a certain
        /// amount from its current distance.
        /// </summary>
        public void Zoom(double factor, bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m=>_View.Zoom(factor, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Set whether the camera's projection mode is orthographic or perspective.
        /// </summary>
        public void SetProjectionType(bool ortho, bool goNow, bool waitForCompletion = true)
        {
            Execute(m=>_View.SetProjectionType(ortho, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Get the spherical azimuth and elevation for this camera's gaze.
        /// </summary>
        public Vector2d GetThetaPhi()
        {
            // Negated for the same reason as in GetOrientation: the angles describe where the
            // camera looks, not the stored Direction.
            return RotationChaser.ThetaPhiForDirection(-1 * _View.Camera.Direction);
        }
        
        /// <summary>
        /// Whether the camera is in perspective projection.
        /// </summary>
        public bool GetIsPerspective()
        {
            // The camera state only stores IsOrtho, so perspective is reported as its negation.
            return !_View.Camera.IsOrtho;
        }

        /// <summary>
        /// Set the camera's FOV (applies to perspective mode only)
        /// </summary>
        /// <param name="fov">Degrees</param>
        public void SetFieldOfView(double fov, bool waitForCompletion = true)
        {
            Execute(m=>_View.SetFieldOfView(fov, m), waitForCompletion);
        }

        /// <summary>
        /// Set the camera's FOV focusing on the rendered spatial areas.
        /// <para/>Horizontal spatial FOV works in orthographic or perspective modes. (Horizontal actually sets vertical
        /// as smallest dimension scales).
        /// <para/>Vertical spatial FOV only works in perspective mode.
        /// </summary>
        /// <param name="horiz">Horizontal spatial camera FOV</param>
        /// <param name="vert">Vertical spatial camera FOV</param>
        public void SetSpatialFieldOfView(double horiz, double vert, bool waitForCompletion = true)
        {
            Execute(m=>_View.SetSpatialFieldOfView(horiz, vert, m), waitForCompletion);
        }

        /// <summary>
        /// Set the min value to display for one dimension.
        /// </summary>
        public void SetMin(D3 axis, double value, bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m=>_View.SetMin(axis, value, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Set the max value to display for one dimension.
        /// </summary>
        public void SetMax(D3 axis, double value, bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m=>_View.SetMax(axis, value, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Set the min/max range to display for on one dimension.
        /// </summary>
        public void SetMinMax(D3 axis, double min, double max, bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m=>_View.SetMinMax(axis, min, max, m, goNow), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set min/max of the rendering volume.
        /// </summary>
        public void ResetMinMax(RectangularSolid volume, bool waitForCompletion = true)
        {
            // The corners are converted one at a time, and the min and max of each axis are then
            // passed as separate nullable values.
            V3<TX,TY,TZ> min = _Factory.GetV3(volume.Min), max = _Factory.GetV3(volume.Max);
            ResetMinMax(min.X, max.X, min.Y, max.Y, min.Z, max.Z, waitForCompletion);
        }

        /// <summary>
        /// Set min/max of the rendering volume.
        /// </summary>
        public void ResetMinMax(TX? minX, TX? maxX, TY? minY, TY? maxY, TZ? minZ, TZ? maxZ, bool waitForCompletion = true)
        {
            // A null bound is passed through unchanged to the camera manager, so what null means
            // for an axis is decided there.
            Execute(m=> _CameraMan.SetMinMax(minX, maxX, minY, maxY, minZ, maxZ, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set min/max for rendering on the X axis.
        /// </summary>
        public void ResetMinMaxX(TX? min, TX? max, bool waitForCompletion = true)
        {
            Execute(m=> _CameraMan.SetMinMaxX(min, max, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set min/max for rendering on the Y axis.
        /// </summary>
        public void ResetMinMaxY(TY? min, TY? max, bool waitForCompletion = true)
        {
            Execute(m=> _CameraMan.SetMinMaxY(min, max, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set min/max for rendering on the Z axis.
        /// </summary>
        public void ResetMinMaxZ(TZ? min, TZ? max, bool waitForCompletion = true)
        {
            Execute(m=> _CameraMan.SetMinMaxZ(min, max, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set min value for rendering on the X axis.
        /// </summary>
        public void ResetMinX(TX? value, bool waitForCompletion = true)
        {
            Execute(m=>_CameraMan.SetMinX(value, m), waitForCompletion);
        }
		
        /// <summary>
        /// Utility method to set max value for rendering on the X axis.
        /// </summary>
        public void ResetMaxX(TX? value, bool waitForCompletion = true)
        {
            Execute(m=>_CameraMan.SetMaxX(value, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set min value for rendering on the Y axis.
        /// </summary>
        public void ResetMinY(TY? value, bool waitForCompletion = true)
        {
            Execute(m=>_CameraMan.SetMinY(value, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set max value for rendering on the Y axis.
        /// </summary>
        public void ResetMaxY(TY? value, bool waitForCompletion = true)
        {
            Execute(m=>_CameraMan.SetMaxY(value, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set min value for rendering on the Z axis.
        /// </summary>
        public void ResetMinZ(TZ? value, bool waitForCompletion = true)
        {
            Execute(m=>_CameraMan.SetMinZ(value, m), waitForCompletion);
        }

        /// <summary>
        /// Utility method to set max value for rendering on the Z axis.
        /// </summary>
        public void ResetMaxZ(TZ? value, bool waitForCompletion = true)
        {
            Execute(m=>_CameraMan.SetMaxZ(value, m), waitForCompletion);
        }

        /// <summary>
        /// Reset this camera accessor's render box/camera view to fit the current data/view state.
        /// </summary>
        public void Reset(bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m=>
            {
                // The recommendation is computed inside the queued action, so it reflects the data
                // state when the action runs, not when Reset was called.
                Bounds<V3<TX, TY, TZ>> recommendation = _CameraMan.GetRecommendation(true);
                RectangularSolid volume =
                    RectangularSolid.FromMinMax(recommendation.MinValue.GetNumericValue(), recommendation.MaxValue.GetNumericValue());
                // The typed bounds are turned into plain numbers before the view gets them,
                // because ResetConversion takes an untyped RectangularSolid.
                _View.ResetConversion(volume, m, goNow);
            }, waitForCompletion);
        }

        /// <summary>
        /// Reset this camera accessor's render box/camera view to fit the given item.
        /// </summary>
        /// <param name="item">Item to fit</param>
        /// <param name="goNow">True to move instantly; false to animate</param>
        /// <param name="waitForCompletion">If true, waits to return until camera animation is complete (always uses async)</param>
        public void ResetForItem(IPhysicalSyncable<V3<TX,TY,TZ>> item, bool goNow = false, bool waitForCompletion = true)
        {
            // A single item is wrapped in a one-element array, so fitting one item and fitting
            // many share the same path.
            ResetForItems(new[] {item}, goNow, waitForCompletion);
        }

        /// <summary>
        /// Reset this camera accessor's render box/camera view to fit the given items.
        /// </summary>
        /// <param name="items">Items to fit</param>
        /// <param name="goNow">True to move instantly; false to animate</param>
        /// <param name="waitForCompletion">If true, waits to return until camera animation is complete (always uses async)</param>
        public void ResetForItems(IPhysicalSyncable<V3<TX,TY,TZ>>[] items, bool goNow = false, bool waitForCompletion = true)
        {
            Execute(m =>
            {
                // The recommendation is computed only from the items passed in, unlike Reset,
                // which uses the manager's own recommendation.
                Bounds<V3<TX, TY, TZ>> recommendation = _CameraMan.CalculateRecommendation(items);
                RectangularSolid volume =
                    RectangularSolid.FromMinMax(recommendation.MinValue.GetNumericValue(), recommendation.MaxValue.GetNumericValue());
                _View.ResetConversion(volume, m, goNow);
            }, waitForCompletion);
        }

        private void Execute(Action<IResetWaiter> action, bool waitForCompletion)
        {
            // Waiting requires the queue and runs the action with the waiter it supplies. Without
            // waiting, the action runs at once on the calling thread with a null waiter, so the
            // view must accept null.
            if (waitForCompletion)
                _Async.QueueAndWait(action);
            else
                action(null);
        }
    }
}
