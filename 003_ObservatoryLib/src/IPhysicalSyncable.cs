/*
 * Adds a TVector data range and its update event to color-syncable items.
 */
using System;

namespace ObservatoryLib
{
    public interface IPhysicalSyncable<TVector> : IColorSyncable, ISyncable, IInteractive where TVector: IV<TVector>
    {
        event Action<bool> PhysicalDataRangeHasUpdated;

        Bounds<TVector> DataMinMax();
    }
}
