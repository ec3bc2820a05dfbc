/*
 * Exposes a color data range and an event for when it changes.
 */
using System;

namespace ObservatoryLib
{
    public interface IColorSyncable
    {
        event Action ColorDataRangeHasUpdated;

        Bounds<IColor> ColorMinMax();
    }
}
