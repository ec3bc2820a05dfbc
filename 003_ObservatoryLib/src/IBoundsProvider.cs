/*
 * Gets and sets bounds of T, with an event carrying updated bounds.
 */
using System;

namespace ObservatoryLib
{
    public interface IBoundsProvider<T> where T : IReal<T>
    {
        event Action<Bounds<T>> BoundsUpdated;

        void SetBounds(Bounds<T> value);

        Bounds<T> GetBounds();
    }
}
