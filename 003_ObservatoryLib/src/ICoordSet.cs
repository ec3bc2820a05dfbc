/*
 * Read-only access to per-dimension values by index, list or dictionary.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public interface ICoordSet<TDim, TValue>
    {
        TValue this[TDim dim] { get; }

        List<TValue> ToList();

        Dictionary<TDim, TValue> ToDictionary();
    }
}
