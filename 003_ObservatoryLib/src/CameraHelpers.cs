using System;

namespace ObservatoryLib
{
    /// <summary>
    /// Utility / extension methods for using cameras.
    /// </summary>
    public static class CameraHelpers
    {
        /// <summary>
        /// Get a vector corresponding with a <see cref="ControlDirection"/>.
        /// </summary>
        public static Vector2d VectorFromDirection(ControlDirection direction)
        {
            // Screen y grows downward here, so Up maps to a negative y value and Down to a
            // positive one.
            switch (direction)
            {
                case ControlDirection.Up: return new Vector2d(0, -1);
                case ControlDirection.Down: return new Vector2d(0, 1);
                case ControlDirection.Left: return new Vector2d(-1, 0);
                case ControlDirection.Right: return new Vector2d(1, 0);
                // Any value other than the four arrows is rejected rather than mapped to a zero
                // vector.
                default: throw new ArgumentOutOfRangeException("direction");
            }
        }



        #region Orientations

        /// <summary>
        /// Set the camera's orientation, specifying the signed axes it should view as 'up' and 'right' on screen.
        /// </summary>
        public static void SetOrientation<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera,
            SignedAxis right, SignedAxis up, bool goImmediately = false)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            Vector3d vup = up.ToVector();
            // The facing direction is the negated cross product right × up. For right = X+ and up
            // = Y+, that is -(0, 0, 1) = (0, 0, -1). Axes that are parallel give a zero cross
            // product and no direction to unitize.
            Vector3d vfacing = -1 * right.ToVector().Cross(vup).Unitize();
            
            // This goes through the two-vector overload, so it never waits for the animation to
            // finish.
            camera.SetOrientation(vfacing, vup, goImmediately);
        }

        /// <summary>
        /// Set the camera's orientation, specifying the 'theta' and 'phi' spherical coordinates. Results depend on how
        /// x, y, and z data are mapped to cartesian coordinates in this observatory's camera configuration.
        /// </summary>
        public static void SetOrientation<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera,
            double theta, double phi, bool goImmediately = false)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            // The resulting direction depends on how RotationChaser maps theta and phi, which is
            // the same mapping GetThetaPhi reads back.
            Vector3d dir = RotationChaser.DirectionForThetaPhi(theta, phi);
            // Uses the default waitForCompletion of true, so this call blocks on the queue until
            // the rotation finishes.
            camera.SetOrientation(dir, goImmediately);
        }

        ///<summary>
        /// Set the subject of the camera's gaze to a single point.
        ///</summary>
        /// <param name="subject">point to look-at</param>
        /// <param name="goNow">True to jump; false to animate</param>
        public static void LookAt<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, Vector3d subject, bool goNow)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            // Uses the default waitForCompletion of true, so this requires a queue.
            camera.SetSubject(subject, goNow);
        }

        /// <summary>
        /// Eye-to-eye with the x and y axes
        /// </summary>
        public static void ViewXY<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, bool goImmediately = false)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            SetOrientation(camera, SignedAxis.Xp, SignedAxis.Yp, goImmediately);
        }

        /// <summary>
        /// Eye-to-eye with the y and z axes
        /// </summary>
        public static void ViewYZ<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, bool goImmediately = false)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            // With right = Y+ and up = Z+, the facing direction works out to -(1, 0, 0), so the
            // camera looks down the negative X axis.
            SetOrientation(camera, SignedAxis.Yp, SignedAxis.Zp, goImmediately);
        }

        /// <summary>
        /// Eye-to-eye with the x and z axes
        /// </summary>
        public static void ViewXZ<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, bool goImmediately = false)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            // With right = X+ and up = Z+, X × Z is (0, -1, 0), so the facing direction is (0, 1,
            // 0) and the camera looks along positive Y.
            SetOrientation(camera, SignedAxis.Xp, SignedAxis.Zp, goImmediately);
        }

        #endregion

        #region Positions

        /// <summary>
        /// Invert the camera's direction on the vertical axis.
        /// </summary>
        public static void FlipUpDown<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, bool goImmediately = false)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            Vector3d dir, right, up;
            camera.GetOrientation(out dir, out right, out up);
            // Only the up vector is negated. Facing is kept, so the image turns upside down
            // without the camera changing where it looks.
            camera.SetOrientation(dir, -up, goImmediately);
        }

        /// <summary>
        /// Invert the camera's direction on the horizontal axis.
        /// </summary>
        public static void FlipLeftRight<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, bool goImmediately = false)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            Vector3d dir, right, up;
            camera.GetOrientation(out dir, out right, out up);
            // Only the facing is negated. Up is kept, so left and right swap on screen.
            camera.SetOrientation(-dir, up, goImmediately);
        }

        #endregion

        #region Projection

        /// <summary>
        /// Switch to using orthographic projection.
        /// </summary>
        public static void SetProjectionOrthographic<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, bool goNow)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            // Waits for completion by default, so the call blocks until the projection change
            // finishes.
            camera.SetProjectionType(true, goNow);
        }

        /// <summary>
        /// Switch to using perspective projection.
        /// </summary>
        public static void SetProjectionPerspective<TX,TY,TZ>(this Camera3dAccessor<TX,TY,TZ> camera, bool goNow)
            where TX : struct, IReal<TX>
            where TY : struct, IReal<TY>
            where TZ : struct, IReal<TZ>
        {
            camera.SetProjectionType(false, goNow);
        }
        #endregion
    }
}
