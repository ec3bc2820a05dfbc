/*
 * Extends the viewer with three-dimensional operations: look-at, camera position and rotation,
 * per-axis zoom and limits on D3 axes, and a choice between ortho and perspective projection. It
 * also offers field-of-view settings and panning, and reports which axes are scaled equally.
 */
namespace ObservatoryLib;

public interface IViewer3d : IViewer
{
    void LookAt(Vector3d data, IResetWaiter waiter, bool goNow);

    void SetPosition(Vector3d data, IResetWaiter waiter, bool goNow);

    void SetRotation(Matrix3 target, IResetWaiter waiter, bool goNow);

    void Zoom(double factor, D3? axis, IResetWaiter waiter, bool goNow);

    void ResetSingleAxis(D3 axis, IResetWaiter waiter, bool goNow);

    void SetMin(D3 axis, double value, IResetWaiter waiter, bool goNow);

    void SetMax(D3 axis, double value, IResetWaiter waiter, bool goNow);

    void SetMinMax(D3 axis, double min, double max, IResetWaiter waiter, bool goNow);

    void SetProjectionType(bool ortho, IResetWaiter waiter, bool goNow);

    /// <summary>
    /// axes comes last because a params array must be the final parameter. Calling it with no axes
    /// passes an empty array, and the call resolves to this overload rather than the base
    /// SetAxesEqual(bool, ...).
    /// </summary>
    void SetAxesEqual(IResetWaiter waiter, bool goNow, params D3[] axes);

    void ResetConversion(RectangularSolid volume, IResetWaiter waiter, bool goNow);

    /// <summary>
    /// Unlike the other view changes, the two field-of-view setters take no goNow flag, and their
    /// waiter defaults to null.
    /// </summary>
    void SetFieldOfView(double vertFullFoV, IResetWaiter waiter = null);

    void SetSpatialFieldOfView(double horiz, double vert, IResetWaiter waiter = null);

    void Pan(bool isFine, MouseDragDataD3 mouse);

    void PanRelativePixels(double horizontal, double vertical);

    D3Set<bool> ScaleEqualAxes { get; }
}
