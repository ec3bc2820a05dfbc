using System;

namespace ObservatoryLib;

/// <summary>
/// Dimension is a public field that is not set on construction, so it holds default(T) unless
/// assigned.
/// </summary>
public class InvalidDimensionException<T> : Exception
{
    public T Dimension;
}
