/*
 * Exposes the scrollable content length and start position, and raises an event carrying a
 * requested start value.
 */
using System;

namespace ObservatoryLib;

public interface IScrollBar
{
    double ContentLength { get; set; }

    double ContentStart { get; set; }

    event Action<double> ContentStartUpdateRequested;
}
