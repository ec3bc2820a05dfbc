/*
 * Color converter that also renders, syncs and interacts. It takes a visible data range and
 * signals conversion or color map changes.
 */
using System;

namespace ObservatoryLib
{
    public interface IColorViewManager : IColorConverter, IRenderAll, ISyncable, IInteractive
    {
        void UpdateVisibleRange(double dataMin, double dataMax, IResetWaiter m = null);

        event Action ConversionGlTexChanged;
        event Action ConversionDataGlChanged;

        event Action ColorMapUpdated;

        Bounds<Real> GetBounds();
    }
}
