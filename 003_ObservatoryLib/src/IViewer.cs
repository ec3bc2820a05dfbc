/*
 * Declares a view onto plotted data. It holds a camera and a data converter guarded by one
 * NamedLock, and raises events when the nearest basis, the conversion, the camera or the visible
 * volume changes. It renders itself through an IRenderer. Its view changes, such as reset, zoom,
 * rotate and equal axes, each take an optional IResetWaiter and a goNow flag.
 */
using ObservatoryLib.Drawing;

using System;

namespace ObservatoryLib;

public interface IViewer : ISyncable, IInteractive, IBackgroundInputRecipient
{
    /// <summary>
    /// This should protect all necessary state in the viewer.
    /// Lock if this object is needed for synchronization.
    /// </summary>
    NamedLock Lock { get; }

    CameraState Camera { get; }

    IConverter3d Converter { get; }

    bool IsComplete();

    RectangularSolid VisibleVolumeData();

    bool AllAxesEqual { get; }

    event Action NearestBasisUpdated;

    event Action ConversionUpdated;

    event Action CameraUpdated;

    event Action VisibleVolumeUpdated;

    void Resize(Size size, RectangularArea screenArea = null);

    void Render(IRenderer renderer);

    void Reset(IResetWaiter waiter, bool goNow);

    void ZoomToSelection(RectangleF window, IResetWaiter waiter, bool goNow);

    void Zoom(double factor, IResetWaiter waiter, bool goNow);

    /// <summary>
    /// Rotate receives a function from one Matrix3 to the destination Matrix3, not a fixed target
    /// matrix.
    /// </summary>
    void Rotate(Func<Matrix3, Matrix3> getDestination, IResetWaiter waiter, bool goNow);

    void SetAxesEqual(bool equal, IResetWaiter waiter, bool goNow);

    void SetAxisSizeFactor(double value);
}
