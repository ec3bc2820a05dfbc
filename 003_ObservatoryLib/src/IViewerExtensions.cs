using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Convenience calls over IViewer, IViewer2d and IViewer3d: the cardinal and relative
    /// rotations (through IViewer.Rotate and RotationChaser's statics), data/pixel conversion,
    /// one-step zooms, and the commands with no waiter that animate (waiter null, goNow false).
    /// </summary>
    public static class IViewerExtensions
    {
        /// <summary>
        /// Flips the view upside down (about the camera's right axis).
        /// </summary>
        public static void Rotate180(this IViewer v, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(RotationChaser.Rotate180, waiter, goNow);
        }

        /// <summary>
        /// Mirrors the view left-right (about the camera's up axis).
        /// </summary>
        public static void Rotate180LeftRight(this IViewer v, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(RotationChaser.Rotate180LeftRight, waiter, goNow);
        }

        /// <summary>
        /// Turns the camera a quarter turn to the right about its view direction.
        /// </summary>
        public static void RotateRight(this IViewer v, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(RotationChaser.RotateRight, waiter, goNow);
        }

        public static void RotateLeft(this IViewer v, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(RotationChaser.RotateLeft, waiter, goNow);
        }

        /// <summary>
        /// The pixel at which a data point appears.
        /// </summary>
        public static Vector2d ToPixels(this IViewer v, Vector3d data)
        {
            return v.Camera.Project(v.Converter.ToGlCoords(data));
        }

        /// <summary>
        /// The data point under a pixel, on the plane through the camera's subject that faces the
        /// camera, reduced to the viewer's two axes.
        /// </summary>
        public static Vector2d PixelToDataCoords(this IViewer2d v, Vector2d pixel)
        {
            return v.To2d(v.Converter.ToDataCoords(v.Camera.UnProjectOntoSubjectPlane(pixel)));
        }

        /// <summary>
        /// facing is the camera's direction column (from the subject toward the camera); up is
        /// made perpendicular to it.
        /// </summary>
        public static void RotateToOrientation(this IViewer3d v, Vector3d facing, Vector3d up, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(m => RotationChaser.RotateToDirAndUp(facing, up), waiter, goNow);
        }

        /// <summary>
        /// Turns the camera's direction column to facing, keeping its up vector.
        /// </summary>
        public static void RotateToDirection(this IViewer3d v, Vector3d facing, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(m => RotationChaser.RotateToDir(m, facing), waiter, goNow);
        }

        /// <summary>
        /// Orbits by horizontal radians about the up axis and vertical radians about the right
        /// axis, from the current rotation target.
        /// </summary>
        public static void RotateRelative(this IViewer3d v, double horizontal, double vertical, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(m => RotationChaser.RotateRelative(m, horizontal, vertical), waiter, goNow);
        }

        public static void RotateAboutUpAxis(this IViewer3d v, double theta, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Rotate(m => RotationChaser.RotateAboutUpAxis(m, theta), waiter, goNow);
        }

        public static void ZoomToSelection(this IViewer v, RectangleF window)
        {
            v.ZoomToSelection(window, null, false);
        }

        public static void LookAt(this IViewer2d v, Vector2d data)
        {
            v.LookAt(data, null, false);
        }

        public static void LookAt(this IViewer3d v, Vector3d data)
        {
            v.LookAt(data, null, false);
        }

        /// <summary>
        /// Resets one axis, or the whole view when axis is null.
        /// </summary>
        public static void Reset(this IViewer2d v, D2? axis)
        {
            v.Reset(axis, null, false);
        }

        public static void ResetSingleAxis(this IViewer3d v, D3 axis)
        {
            v.ResetSingleAxis(axis, null, false);
        }

        /// <summary>
        /// One zoom step (a wheel notch): zooming in shrinks the visible range about its centre by
        /// CameraState.ZoomStep, zooming out grows it by the same. A null axis zooms all axes.
        /// </summary>
        public static void Zoom(this IViewer2d v, bool zoomIn, D2? axis = null, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Zoom(ZoomStepFactor(zoomIn), axis, waiter, goNow);
        }

        public static void Zoom(this IViewer3d v, bool zoomIn, D3? axis = null, IResetWaiter waiter = null, bool goNow = false)
        {
            v.Zoom(ZoomStepFactor(zoomIn), axis, waiter, goNow);
        }

        /// <summary>
        /// The factor the viewers' Zoom applies to the visible side lengths.
        /// </summary>
        private static double ZoomStepFactor(bool zoomIn)
        {
            return zoomIn ? 1 / CameraState.ZoomStep : CameraState.ZoomStep;
        }
    }
}
