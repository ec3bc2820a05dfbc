using System;

namespace ObservatoryLib;

/// <summary>
/// Dimension is a public field; the constructor that takes the dimension sets it.
/// </summary>
public class InvalidDimensionException<T> : Exception
{
    public T Dimension;

    public InvalidDimensionException(T dimension) : base("Invalid dimension: " + dimension)
    {
        Dimension = dimension;
    }
}
