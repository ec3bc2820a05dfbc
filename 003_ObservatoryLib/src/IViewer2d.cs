/*
 * Extends the viewer with two-dimensional operations. It reports the visible area in data and
 * pixel terms and converts vectors between data, GL, pixel and 3d forms. Its per-axis view changes
 * on D2 axes take the same waiter and goNow pair as the base viewer.
 */
namespace ObservatoryLib;

public interface IViewer2d : IViewer
{
    RectangularArea VisibleAreaData();

    RectangularArea PixelArea();

    /// <summary>
    /// scale and offset data coordinates according to view settings
    /// </summary>
    Vector2d ToGlCoords(Vector2d data);

    /// <summary>
    /// reverse the transform from ToGlCoords
    /// </summary>
    Vector2d ToDataCoords(Vector2d gl);

    Vector2d GetPixel(Vector2d data);

    Vector3d To3d(Vector2d v);

    Vector2d To2d(Vector3d v);

    /// <summary>
    /// Returns a per-axis bool set, one flag for each D2 axis.
    /// </summary>
    CoordSet<D2, bool> AxesHeldEqual();

    void ResetConversion(RectangularArea area, IResetWaiter waiter, bool goNow);

    /// <summary>
    /// Reset and Zoom take a nullable D2 axis, so callers may pass null instead of naming an axis.
    /// Their extra parameter keeps them distinct from the base overloads.
    /// </summary>
    void Reset(D2? axis, IResetWaiter waiter, bool goNow);

    void LookAt(Vector2d data, IResetWaiter waiter, bool goNow);

    void Zoom(double factor, D2? axis, IResetWaiter waiter, bool goNow);

    void ZoomToArea(RectangularArea area, IResetWaiter waiter, bool goNow);

    void SetMin(D2 axis, double min, IResetWaiter waiter, bool goNow);

    void SetMax(D2 axis, double max, IResetWaiter waiter, bool goNow);

    void SetMinMax(D2 axis, double min, double max, IResetWaiter waiter, bool goNow);

    void Pan(bool isFine, MouseDragDataD2 mouse);

    /// <summary>
    /// Overloads the base SetAxisSizeFactor(double) with a separate factor for each axis, packed in
    /// a Vector2d.
    /// </summary>
    void SetAxisSizeFactor(Vector2d factor);
}
