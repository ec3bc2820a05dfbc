/*
 * Color value that may be absent, resolved to GLColor through a converter.
 */
using System;

namespace ObservatoryLib
{
    public interface IColor : IReal<IColor>, IRealValue, IVal<IColor>, IComparable<IColor>
    {
        GLColor GetColor(IColorConverter color);

        bool HasValue { get; }
    }
}
